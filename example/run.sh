#!/usr/bin/env bash
# Builds and starts the example with the Windows stand-ins of stubs/, giving them sample data where the
# caller has not set it (an empty STUB_PICKER_SELECTION cancels the object picker).
set -eu
cd "$(dirname "$0")/.."
dotnet build example --nologo -v q
out=$PWD/example/bin/Debug/net48
export LD_LIBRARY_PATH=$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export STUB_SERVERS=${STUB_SERVERS-'SQLPROD=4;FILES1=2;SQLTEST=5'}
export STUB_PICKER_SELECTION=${STUB_PICKER_SELECTION-'WinNT://CORP/jdoe'}
export STUB_ACCOUNTS=${STUB_ACCOUNTS-'CORP\jdoe=Secret1'}
export STUB_OS_SKU=${STUB_OS_SKU-7}
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$out/LorreTro.Manager.Tools.Example.exe"
fi
exec xvfb-run -a mono "$out/LorreTro.Manager.Tools.Example.exe"
