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
        /// Overwrites PARSER_DEBUG_FILE_NAME under Application.persistentDataPath with the text and
        /// logs the file's path.
        /// </summary>
        public static void WriteToParserDebugFile(string text)
        {
            string path = Path.Combine(Application.persistentDataPath, PARSER_DEBUG_FILE_NAME);
            File.WriteAllText(path, text);
            Debug.Log("Serializer debug text written to " + path);
        }
    }
}
