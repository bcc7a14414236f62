#!/usr/bin/env bash
# Builds the programs into one installation folder (default: install/): they find each other, their
# converters (links to the system's ffmpeg, flac and mp3gain) and their Databases/ beside themselves.
# The configurator (net48, run by Mono) goes into its own Configurator/ subfolder, whose parent is its
# installation root, since its libraries are other builds of the same names. The installer helper shortcuts
# goes beside it: it makes the configurator's shortcuts from its own folder.
set -euo pipefail
cd "$(dirname "$0")"
dir=$(realpath -m "${1:-install}")
for p in Syvolio.HomeDJ.Server Syvolio.HomeDJ.LibraryScanner Syvolio.HomeDJ.ReplayGainProcessor Syvolio.HomeDJ.Preview Syvolio.HomeDJ.DbSave Syvolio.HomeDJ.PlaylistImport \
         hdjupdater Syvolio.Privelix.WebArt Syvolio.Privelix.MixServer Syvolio.HomeDJ.Fingerprint; do
  dotnet build "$p" -nologo -v q -clp:ErrorsOnly -o "$dir"
done
dotnet build Syvolio.HomeDJ.Configurator -nologo -v q -clp:ErrorsOnly -o "$dir/Configurator"
dotnet build shortcuts -nologo -v q -clp:ErrorsOnly -o "$dir/Configurator"
echo "installed in $dir"
