/*
 * Shows the Windows directory object picker so one user account can be chosen, and returns that
 * account's domain and user names. SelectSingleAccountDialog creates an instance and calls
 * ShowSingleAccountPicker. That method marshals six scope descriptions into unmanaged memory,
 * initializes the COM picker and runs its dialog. On success, ProcessSelections reads the
 * selection list out of the returned data object into ADObject values. The single result's name is
 * then refined by parsing its ADsPath. Exceptions in the public and parsing methods go to the
 * exception policy named Default, which decides whether they are rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;


namespace LorreTro.Manager.Tools
{

  /// <summary>
  /// Wrapper class for <see cref="IDsObjectPicker"/> object picker.  Provides .NET friendly method(s), structures and enumerations
  /// to simplify object picker usage in managed code.
  /// </summary>
  public class ObjectPickerWrapper
  {


    /// <summary>
    /// Private, so instances are created only inside SelectSingleAccountDialog. The class has no
    /// fields; the instance only gives access to the instance helper methods.
    /// </summary>
    private ObjectPickerWrapper() { }


    #region OBJECT PICKER INTEROP OBJECTS
    //==================================================================================================================================
    // COM Interop Declarations. http://msdn.microsoft.com/library/en-us/dnvsgen/html/netcomlifecycle.asp
    //==================================================================================================================================

    private enum HRESULT : int
    {
      /// <summary>
      /// Only S_OK is compared against. Any other code returned by InvokeDialog makes
      /// ShowSingleAccountPicker return null.
      /// </summary>
      S_OK = 0x00000000,
      S_FALSE = 0x00000001,
      E_NOTIMPL = unchecked((int)0x80004001)
    };


    /// <summary>
    /// Method order in a ComImport interface fixes which vtable slot each call uses. These members
    /// must stay in this order even though only GetData is called; the IntPtr parameters exist only
    /// to fill out the slots.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010E-0000-0000-C000-000000000046")]
    private interface IDataObject
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM b);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM b);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int QueryGetData(IntPtr a);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int GetCanonicalFormatEtc(IntPtr a, IntPtr b);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int SetData(IntPtr a, IntPtr b, int c);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int EnumFormatEtc(uint a, IntPtr b);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int DAdvise(IntPtr a, uint b, IntPtr c, ref uint d);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int DUnadvise(uint a);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      int EnumDAdvise(IntPtr a);
    }


    [ComImport()]
    [Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDsObjectPicker
    {
      /// <summary>
      /// Initialize has no PreserveSig, so a failing HRESULT surfaces as an exception. InvokeDialog
      /// keeps PreserveSig, so its success code comes back as a value that can be compared.
      /// </summary>
      void Initialize(ref DSOP_INIT_INFO pInitInfo);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      HRESULT InvokeDialog(IntPtr HWND, out IDataObject lpDataObject);
    }


    /// <summary>
    /// Creating this class with new activates the COM object, and the cast to IDsObjectPicker in
    /// ShowSingleAccountPicker performs the interface query.
    /// </summary>
    [ComImport, Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7")]
    [ClassInterface(ClassInterfaceType.None)]
    private class DSObjectPicker { }


    /// <summary>
    /// Releases whatever the STGMEDIUM holds according to its tymed. ProcessSelections calls it in
    /// its finally block once the selection list has been read.
    /// </summary>
    [DllImport("ole32.dll")]
    private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
    #endregion


    #region OBJECT PICKER INTEROP Structures/Enumerations
    //==================================================================================================================================
    // IDsObjectPicker interop Structures / Enums. More info: http://msdn.microsoft.com/msdnmag/issues/04/08/NetInsides/
    //==================================================================================================================================

    [Flags]
    private enum DSOP_SCOPE_TYPE_FLAGS : uint
    {
      DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x00000001,
      DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x00000002,
      DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004,
      DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x00000008,
      DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x00000010,
      DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020,
      DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040,
      DSOP_SCOPE_TYPE_WORKGROUP = 0x00000080,
      DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100,
      DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200
    }


    [Flags]
    private enum DSOP_INIT_INFO_FLAGS : uint
    {
      DSOP_FLAG_MULTISELECT = 0x00000001,
      DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002
    }


    [Flags]
    private enum DSOP_SCOPE_INIT_INFO_FLAGS : int
    {
      DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x00000001,
      DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT = 0x00000002,
      DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP = 0x00000004,
      DSOP_SCOPE_FLAG_WANT_PROVIDER_GC = 0x00000008,
      DSOP_SCOPE_FLAG_WANT_SID_PATH = 0x00000010,
      DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH = 0x00000020,
      DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x00000040,
      DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x00000080,
      DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x00000100,
      DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x00000200
    }


    [Flags]
    private enum DSOP_DOWNLEVEL_FLAGS : uint
    {
      DSOP_DOWNLEVEL_FILTER_USERS = 0x80000001,
      DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = 0x80000002,
      DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = 0x80000004,
      DSOP_DOWNLEVEL_FILTER_COMPUTERS = 0x80000008,
      DSOP_DOWNLEVEL_FILTER_WORLD = 0x80000010,
      DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER = 0x80000020,
      DSOP_DOWNLEVEL_FILTER_ANONYMOUS = 0x80000040,
      DSOP_DOWNLEVEL_FILTER_BATCH = 0x80000080,
      DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER = 0x80000100,
      DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP = 0x80000200,
      DSOP_DOWNLEVEL_FILTER_DIALUP = 0x80000400,
      DSOP_DOWNLEVEL_FILTER_INTERACTIVE = 0x80000800,
      DSOP_DOWNLEVEL_FILTER_NETWORK = 0x80001000,
      DSOP_DOWNLEVEL_FILTER_SERVICE = 0x80002000,
      DSOP_DOWNLEVEL_FILTER_SYSTEM = 0x80004000,
      DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = 0x80008000,
      DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER = 0x80010000,
      DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = 0x80020000,
      DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE = 0x80040000,
      DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE = 0x80080000,
      DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON = 0x80100000
    }


    [Flags]
    public enum DSOP_FILTER_FLAGS_FLAGS : uint
    {
      DSOP_FILTER_INCLUDE_ADVANCED_VIEW = 0x00000001,
      DSOP_FILTER_USERS = 0x00000002,
      DSOP_FILTER_BUILTIN_GROUPS = 0x00000004,
      DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x00000008,
      DSOP_FILTER_UNIVERSAL_GROUPS_DL = 0x00000010,
      DSOP_FILTER_UNIVERSAL_GROUPS_SE = 0x00000020,
      DSOP_FILTER_GLOBAL_GROUPS_DL = 0x00000040,
      DSOP_FILTER_GLOBAL_GROUPS_SE = 0x00000080,
      DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL = 0x00000100,
      DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE = 0x00000200,
      DSOP_FILTER_CONTACTS = 0x00000400,
      DSOP_FILTER_COMPUTERS = 0x00000800
    }


    /// <summary>
    /// Nested inside DSOP_FILTER_FLAGS. ShowSingleAccountPicker sets only flBothModes, leaving the
    /// mixed-mode-only and native-mode-only fields zero.
    /// </summary>
    private struct DSOP_UPLEVEL_FILTER_FLAGS
    {
      [MarshalAs(UnmanagedType.U4)]
      public DSOP_FILTER_FLAGS_FLAGS flBothModes;
      public uint flMixedModeOnly;
      public uint flNativeModeOnly;
    }


    private struct DSOP_FILTER_FLAGS
    {
      [MarshalAs(UnmanagedType.Struct)]
      public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
      [MarshalAs(UnmanagedType.U4)]
      public DSOP_DOWNLEVEL_FLAGS flDownlevel;
    }


    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DSOP_SCOPE_INIT_INFO
    {
      /// <summary>
      /// cbSize must hold the marshaled size. ShowSingleAccountPicker sets it from Marshal.SizeOf,
      /// and the same size is the stride used when the array is copied into unmanaged memory.
      /// </summary>
      public uint cbSize;
      [MarshalAs(UnmanagedType.U4)]
      public DSOP_SCOPE_TYPE_FLAGS flType;
      [MarshalAs(UnmanagedType.U4)]
      public DSOP_SCOPE_INIT_INFO_FLAGS flScope;
      [MarshalAs(UnmanagedType.Struct)]
      public DSOP_FILTER_FLAGS FilterFlags;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzDcName;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzADsPath;
      public uint hr;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DSOP_INIT_INFO
    {
      public uint cbSize;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzTargetComputer;
      public uint cDsScopeInfos;
      /// <summary>
      /// A raw pointer to the unmanaged block of DSOP_SCOPE_INIT_INFO records, with cDsScopeInfos
      /// giving their count. The managed array cannot be placed here directly, so it is copied out
      /// first.
      /// </summary>
      public IntPtr aDsScopeInfos;
      [MarshalAs(UnmanagedType.U4)]
      public DSOP_INIT_INFO_FLAGS flOptions;
      public uint cAttributesToFetch;
      public IntPtr apwzAttributeNames;
    }
    #endregion


    #region DATA OBJECT Enums / Structs / Consts
    //==================================================================================================================================
    // IDataObject Structures / Enums, interop
    //==================================================================================================================================

    [Flags]
    private enum TYMED : int
    {
      TYMED_HGLOBAL = 1,
      TYMED_FILE = 2,
      TYMED_ISTREAM = 4,
      TYMED_ISTORAGE = 8,
      TYMED_GDI = 16,
      TYMED_MFPICT = 32,
      TYMED_ENHMF = 64,
      TYMED_NULL = 0
    }

    [Flags]
    private enum DVASPECT : int
    {
      DVASPECT_CONTENT = 1,
      DVASPECT_THUMBNAIL = 2,
      DVASPECT_ICON = 4,
      DVASPECT_DOCPRINT = 8
    }

    /// <summary>
    /// hGlobal receives the memory handle because ProcessSelections requests TYMED_HGLOBAL. The
    /// same struct is then passed to ReleaseStgMedium.
    /// </summary>
    private struct STGMEDIUM
    {
      public uint tymed;
      public IntPtr hGlobal;
      public object pUnkForRelease;
    }

    private struct FORMATETC
    {
      public int cfFormat;
      public IntPtr ptd;
      [MarshalAs(UnmanagedType.U4)]
      public DVASPECT dwAspect;
      public int lindex;
      public uint tymed;
    }
    #endregion


    #region OBJECT PICKER INTEROP Structures/Enumerations
    //==================================================================================================================================
    // Select Object Dialog helper Structures/Enumerations
    //==================================================================================================================================

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DS_SELECTION
    {
      /// <summary>
      /// PtrToStructure copies each LPWStr into a managed string, so the values moved into ADObject
      /// stay readable after the medium is released.
      /// </summary>
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzName;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzADsPath;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzClass;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string pwzUPN;
      /// <summary>
      /// Not read, because ShowSingleAccountPicker sets cAttributesToFetch to 0.
      /// </summary>
      public IntPtr pvarFetchedAttributes;
      public uint flScopeType;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DS_SELECTION_LIST
    {
      /// <summary>
      /// These two uint counts form an 8-byte header before the array. That is why
      /// ProcessSelections skips Marshal.SizeOf(uint) * 2 bytes before reading the first
      /// DS_SELECTION.
      /// </summary>
      public uint cItems;
      public uint cFetchedAttributes;
      public DS_SELECTION[] aDsSelection;
    }
    #endregion



    /// <summary>
    /// Managed copy of the four strings kept from each DS_SELECTION, so nothing refers to unmanaged
    /// memory after ProcessSelections returns.
    /// </summary>
    private struct ADObject
    {
      public string ClassName;
      public string Name;
      public string ADsPath;
      public string UPN;
    }     



    //==================================================================================================================================
    // Public helper methods
    //==================================================================================================================================

    /// <summary>
    /// Displays a dialog that prompts the user to select a single user account.
    /// </summary>
    /// <param name="parentControl">Dialog parent control.</param>
    /// <param name="domainName">Returns the selected user's domain name.</param>
    /// <param name="userName">Returns the selected user's account name</param>
    /// <returns>True if user selected an account, otherwise false.</returns>
    public static bool SelectSingleAccountDialog(Control parentControl, out string domainName, out string userName)
    {
      // Both outputs stay null when the dialog is cancelled, fails, or returns a count other than
      // one; the method then returns false.
      domainName = null;
      userName = null;
      try
      {
        ObjectPickerWrapper objPicker = new ObjectPickerWrapper();
        // The parent control's handle owns the dialog. A null parentControl throws here and is
        // routed to the catch block below.
        ADObject[] objects = objPicker.ShowSingleAccountPicker(parentControl.Handle);


        if (objects != null)
        {
          // No multiselect flag is passed to the picker, so exactly one entry is the accepted
          // result.
          if (objects.Length == 1)
          {
            /// Populate outbound properties
            userName = objects[0].Name;
            string localDomainName = string.Empty;
            // If the ADsPath matches neither WinNT pattern, userName keeps the Name set above and
            // domainName stays empty.
            objPicker.GetUserAndDomainFromADsPath(objects[0].ADsPath, ref userName, ref localDomainName);
            domainName = localDomainName;
            return true;
          }
        }
      }
      catch (Exception exp)
      {
        // HandleException returns true when the Default policy wants the exception rethrown.
        // Otherwise the exception is swallowed and the method falls through to return false.
        if ( ExceptionPolicy.HandleException(exp, "Default") )
        {
          throw;
        }
      }

      return false;
    }


    //==================================================================================================================================
    // Private methods and helpers
    //==================================================================================================================================

    /// <summary>
    /// Displays a single account picker dialog.
    /// </summary>
    /// <param name="parentHandle">Dialog object's owner.</param>
    /// <returns>An array of ADObject structures containing the objects the user selected, or null if the user selected nothing or there was a failure.</returns>
    private ADObject[] ShowSingleAccountPicker(IntPtr parentHandle)
    {

      IntPtr scopeInitInfoBuff = IntPtr.Zero;
      try
      {
        IDsObjectPicker picker = (IDsObjectPicker)new DSObjectPicker();


        /// Initialize an array of scope init structures (required in DSOP_INIT_INFO)
        DSOP_SCOPE_INIT_INFO[] scopeInitInfos = new DSOP_SCOPE_INIT_INFO[6];
        // All six scopes share the same settings: the WinNT provider, the users default filter,
        // and user filters for both uplevel and downlevel. The switch below then gives each entry
        // its own scope type.
        for (int i = 0; i < scopeInitInfos.Length; i++)
        {
          scopeInitInfos[i].cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
          scopeInitInfos[i].flScope = DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT |
                                      DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS;
          scopeInitInfos[i].FilterFlags.Uplevel.flBothModes =
          DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_INCLUDE_ADVANCED_VIEW | DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_USERS;
          scopeInitInfos[i].FilterFlags.flDownlevel = DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_USERS;


          switch (i)
          {
            case 0: // specific domain
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN;
              // Only the two joined-domain entries, indexes 0 and 1, carry the starting-scope
              // flag. The other four entries set only their type.
              scopeInitInfos[i].flScope |= DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_STARTING_SCOPE;
              break;
            case 1: // specific domain 
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN;
              scopeInitInfos[i].flScope |= DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_STARTING_SCOPE;
              break;
            case 2: // global catalog
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_GLOBAL_CATALOG;
              break;
            case 3: // enterprise domain
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN;
              break;
            case 4: // external
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN |
                  DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN;
              break;
            case 5: // target computer only
              scopeInitInfos[i].flType = DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER;
              break;
          }
        }


        // Alloc and write blocks of memory to be free'd in the finally block
        scopeInitInfoBuff = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)) * scopeInitInfos.Length);
        // The records are laid back to back: record i is written at base + i *
        // SizeOf(DSOP_SCOPE_INIT_INFO), so with a size of s bytes record 3 starts at offset 3s.
        // fDeleteOld is false because the freshly allocated block holds no earlier structure. The
        // string fields are left null, and freeing this one block in finally is the only cleanup
        // done.
        for (int i = 0; i < scopeInitInfos.Length; i++)
        {
          // Move structure to mem buffer
          Marshal.StructureToPtr(scopeInitInfos[i], (IntPtr)((long)scopeInitInfoBuff + (i * Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)))), false);
        }


        //Initialize the actual init info structure
        DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
        // Must come from the marshaled size, the same way as each scope record's cbSize.
        initInfo.cbSize = (uint)Marshal.SizeOf(initInfo);
        initInfo.pwzTargetComputer = null; // local machine
        initInfo.cDsScopeInfos = (uint)scopeInitInfos.Length;
        initInfo.aDsScopeInfos = scopeInitInfoBuff;
        // DSOP_FLAG_MULTISELECT is not set, which matches the single-result check in
        // SelectSingleAccountDialog.
        initInfo.flOptions = DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;
        // No extra attributes are requested, so the returned selections carry no fetched attribute
        // values.
        initInfo.cAttributesToFetch = 0;
        initInfo.apwzAttributeNames = IntPtr.Zero;       


        // Initialize and invoke the object picker
        picker.Initialize(ref initInfo);
        IDataObject dataObj;
        // Because of PreserveSig, the HRESULT is returned here instead of being thrown. dataObj is
        // used only when the result is S_OK.
        HRESULT dlgResult = picker.InvokeDialog(parentHandle, out dataObj);


        // if dialog returned successfully, process user selections
        if (dlgResult == HRESULT.S_OK)
        {
          return ProcessSelections(dataObj);
        }
        else
        {
          return null;
        }
      }
      finally
      {
        //free the interop memory when we're done.
        if (scopeInitInfoBuff != IntPtr.Zero) Marshal.FreeHGlobal(scopeInitInfoBuff);
      }
    }



    /// <summary>
    /// Processes and returns a list of selections returned from the Object Picker.
    /// </summary>
    /// <param name="dataObj">A <see cref="IDataObject"/> contained in the out parameter of the  <see cref="IDsObjectPicker.InvokeDialog"/>.</param>
    /// <returns>An array of <see cref="ADObject"/> structures REPRESENTING the objects selected by the user, null if the user cancelled or there was a failure.</returns>
    private ADObject[] ProcessSelections(IDataObject dataObj)
    {
      // A null data object yields null, which callers treat as no selection.
      if (dataObj == null) return null;
      ADObject[] selections = null;


      STGMEDIUM stgmedium = new STGMEDIUM();
      // Asks for the data as an HGLOBAL, matching fmt.tymed below.
      stgmedium.tymed = (uint)TYMED.TYMED_HGLOBAL;
      stgmedium.hGlobal = IntPtr.Zero;
      stgmedium.pUnkForRelease = null;

      FORMATETC fmt = new FORMATETC();
      // GetFormat registers the named clipboard format if it is not already known and returns its
      // id. Registered format ids are shared system-wide, so the id matches the one the picker
      // uses.
      fmt.cfFormat = DataFormats.GetFormat("CFSTR_DSOP_DS_SELECTION_LIST").Id;
      fmt.ptd = IntPtr.Zero;
      fmt.dwAspect = DVASPECT.DVASPECT_CONTENT;
      // An lindex of -1 requests all of the data rather than one part.
      fmt.lindex = -1;
      fmt.tymed = (uint)TYMED.TYMED_HGLOBAL;


      // get the data object, process the dsselectionlist returned
      dataObj.GetData(ref fmt, ref stgmedium);
      // GlobalLock turns the HGLOBAL into a readable pointer. It is unlocked and the medium released
      // in the finally block even if reading a selection throws.
      IntPtr byteArrayPtr = NativeMethods.GlobalLock(stgmedium.hGlobal);
      //Increment pointer appropriately while accessing items of structure.

      try
      {
        // selectionList walks forward through the locked block, while byteArrayPtr stays at the
        // start so finally can unlock it.
        IntPtr selectionList = byteArrayPtr;

        // The first four bytes are the item count from the list header.
        int selectionCount = Marshal.ReadInt32(byteArrayPtr);


        // A zero count leaves selections null, which looks the same to the caller as a cancel.
        if (selectionCount > 0)
        {
          selections = new ADObject[selectionCount];
          selectionList = (IntPtr)((long)selectionList + Marshal.SizeOf(typeof(uint)) * 2); // Move pointer beyond bytes that indicate the number of items.

          for (int i = 0; i < selectionCount; i++)
          {
            // Each record is read at the current pointer, which then advances by
            // SizeOf(DS_SELECTION). For example, with two items of size s, the records are read at
            // offsets 8 and 8 + s.
            DS_SELECTION retSelection = (DS_SELECTION)Marshal.PtrToStructure(selectionList, typeof(DS_SELECTION));

            //Move pointer past structure that was just accessed.
            selectionList = (IntPtr)((long)selectionList + Marshal.SizeOf(typeof(DS_SELECTION)));
            selections[i] = new ADObject();
            selections[i].Name = retSelection.pwzName;
            selections[i].ADsPath = retSelection.pwzADsPath;
            selections[i].UPN = retSelection.pwzUPN;
            selections[i].ClassName = retSelection.pwzClass;
          } //for
        } // if selectioncount > 0
      }
      finally
      {
        // Unlocks through the pointer GlobalLock returned. ReleaseStgMedium runs in every case,
        // including when the lock gave a zero pointer.
        if (byteArrayPtr != IntPtr.Zero) NativeMethods.GlobalUnlock(byteArrayPtr);
        ReleaseStgMedium(ref stgmedium);
      }
      // Null when the count was zero, otherwise one ADObject per selection, in list order.
      return selections;
    }


    //==================================================================================================================================
    // Miscellaneous string conversion helper methods
    //==================================================================================================================================

    /// <summary>
    /// Gets the domain and user names from a UPN e.g. user@domain.corp.example.
    /// </summary>
    /// <param name="UPN"></param>
    /// <param name="UserName"></param>
    /// <param name="DomainName"></param>
    private void GetUserAndDomainNameFromUPN(string UPN, ref string UserName, ref string DomainName)
    {
      try
      {
        // The buffer holds 1024 characters. cOut passes that capacity in by ref and carries back
        // the length TranslateName reports.
        StringBuilder samCompatibleName = new StringBuilder(1024);
        int cOut = samCompatibleName.Capacity;
        // When TranslateName returns false, both ref parameters keep the values they came in with.
        if (NativeMethods.TranslateName(UPN, NativeMethods.EXTENDED_NAME_FORMAT.NameUserPrincipal, NativeMethods.EXTENDED_NAME_FORMAT.NameSamCompatible, samCompatibleName, ref cOut))
        {
          //look for the backslash[0x005c]
          string[] tmpStrings = samCompatibleName.ToString().Split(new char[] { '\\' });
          DomainName = tmpStrings.Length > 0 ? tmpStrings[0] : string.Empty; // extract domain, if any
          UserName = tmpStrings.Length > 1 ? tmpStrings[1] : string.Empty;
        }
      }
      catch (Exception exp)
      {
        // The same policy handling as in SelectSingleAccountDialog. When the policy does not ask
        // for a rethrow, the ref values are left as they were.
        if ( ExceptionPolicy.HandleException(exp, "Default") )
        {
          throw;
        }
      }
    }


    /// <summary>
    /// Gets username and domain from an ADSPath e.g. WinNT://region.corp.example/domain/user.
    /// http://msdn.microsoft.com/library/en-us/vclang/html/_langref_regular_expression_syntax.asp#regular_expression_syntax
    /// </summary>
    /// <param name="ADsPath"></param>
    /// <param name="UserName"></param>
    /// <param name="DomainName"></param>
    private void GetUserAndDomainFromADsPath(string ADsPath, ref string UserName, ref string DomainName)
    {
      try
      {
        string[] adsPathSplit = System.Text.RegularExpressions.Regex.Split(ADsPath, "^WinNT://([^/]*)/([^/]*)/([^/]*)$");
        if (adsPathSplit.Length > 4)
        {
          DomainName = adsPathSplit[2];
          UserName = adsPathSplit[3];
        }
        else
        {
          adsPathSplit = System.Text.RegularExpressions.Regex.Split(ADsPath, "^WinNT://([^/]*)/([^/]*)$");
          if (adsPathSplit.Length > 3)
          {
            DomainName = adsPathSplit[1];
            UserName = adsPathSplit[2];
          }
        }
      }
      catch (Exception exp)
      {
        // When the policy does not ask for a rethrow, the ref parameters keep whatever was
        // assigned before the exception.
        if ( ExceptionPolicy.HandleException(exp, "Default") )
        {
          throw;
        }
      }
    }
  }
}
