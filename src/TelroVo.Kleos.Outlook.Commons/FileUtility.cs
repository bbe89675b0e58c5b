/*
 * Says whether a path is a mail file, meaning a .msg or .eml extension in any letter case; a path
 * with no extension gives false.
 */
using System;
using System.IO;

namespace TelroVo.Kleos.Outlook.Commons
{
    public static class FileUtility
    {
        public static bool IsEmail(string path)
        {
            var ext = Path.GetExtension(path);
            return ext.Equals(".msg", StringComparison.OrdinalIgnoreCase) || ext.Equals(".eml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
