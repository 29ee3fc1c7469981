using System.IO;
using UnityEngine;


namespace Bravibex
{
    /// <summary>
    /// Puts readable serializer output (Serializer.ToDebugString) where it can be looked at.
    /// </summary>
    public static class SerializeDebugHelper
    {
        public const string PARSER_DEBUG_FILE_NAME = "SerializerParserDebug.txt";

        /// <summary>
        /// Overwrites PARSER_DEBUG_FILE_NAME under Application.persistentDataPath with the text, logs
        /// the file's path and returns it.
        /// </summary>
        public static string WriteToParserDebugFile(string text)
        {
            string directory = Application.persistentDataPath;
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string path = Path.Combine(directory ?? "", PARSER_DEBUG_FILE_NAME);
            File.WriteAllText(path, text ?? "");
            Debug.Log("Serializer debug text written to " + path);
            return path;
        }
    }
}
