/*
 * Checks whether a record number resolves to a given path by climbing parent links in a map from
 * record number to name and parent, then comparing the built path with the given one
 * case-insensitively under the current culture.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CALSAVO.RemoteAgent.Common.Utils.MFT
{
    public static class PathHelper
    {
        public static bool GetFullyQualifiedPath(string path, Dictionary<uint, FileNameAndParentFrn> mftDictOffsets, uint frn, HashSet<string> splittedPath)
        {
            string fullyQualifiedPath             = string.Empty;
            FileNameAndParentFrn fileNameAPrntFrn = null;

            if (mftDictOffsets.TryGetValue(frn, out fileNameAPrntFrn))
            {
                fullyQualifiedPath     = fileNameAPrntFrn.Name;
                int iTimeOutController = 0;

                // The walk stops at a parent number of zero, or after at most Count+1 steps so
                // that a cycle in the parent links cannot loop forever.
                while (fileNameAPrntFrn.ParentFrn != 0 && iTimeOutController++ <= mftDictOffsets.Count)
                {
                    // The current name, starting with the leaf's, must be one of the wanted path's
                    // components; otherwise climbing stops early.
                    if(!splittedPath.Contains(fileNameAPrntFrn.Name))
                        break;

                    if (mftDictOffsets.TryGetValue(fileNameAPrntFrn.ParentFrn, out fileNameAPrntFrn))
                    {
                        fullyQualifiedPath = Path.Combine(fileNameAPrntFrn.Name, fullyQualifiedPath);
                    }
                    else
                        break;
                }
            }

            return path.Equals(fullyQualifiedPath, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
