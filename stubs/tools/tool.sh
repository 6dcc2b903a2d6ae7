# The work that the stand-ins of the vendor tools share (sourced by each, so $0 is the tool's name): takes
# /PFILE:"<file>", appends "<tool> <file>" to tools.log beside the tool and ends with 0 when that file exists, 1 when not.
sFile="${1#/PFILE:}"
echo "$(basename "$0") $sFile" >> "$(dirname "$0")/tools.log"
[ -e "$sFile" ]
