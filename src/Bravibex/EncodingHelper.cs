/*
 * Predicts how many bytes BinaryWriter.Write(string) emits for a string under the shared
 * s_UsedEncoding, and checks the prediction against a real write. DoBinaryWriterTests writes
 * strings of growing length into one MemoryStream and logs only the lengths whose measured size
 * differs from the prediction.
 */
using System.IO;
using System.Text;
using UnityEngine;


namespace Bravibex
{
    public class EncodingHelper
    {
        /// <summary>
        /// The prediction and the test writer both read this field; the test writer takes whatever
        /// value it holds when it is created.
        /// </summary>
        public static Encoding s_UsedEncoding = Encoding.UTF8;

        // the number of bytes that would be written to the stream is predicted.
        public static int PredictBinaryWriterTextLength(string str)
        {
            int textLength = s_UsedEncoding.GetByteCount(str);

            // one byte for the length prefix
            int predicted = textLength + 1;

            // prefixed with 7 bit encoded length 
            if (textLength >= 128)
            {
                predicted++;
            }

            return predicted;
        }

        private static void CheckBinaryWriterTextLengthPrediction(BinaryWriter writer, string testString)
        {
            int predictedTotal = PredictBinaryWriterTextLength(testString);

            long oldPos = writer.BaseStream.Position;
            writer.Write(testString);

            // Only the position change counts, so earlier writes into the same stream do not
            // affect this measurement.
            long totalWritten = writer.BaseStream.Position - oldPos;

            if (predictedTotal != totalWritten)
            {
                Debug.Log("[" + testString + "] - GetCount*: + " + predictedTotal + " + Written Size: " + totalWritten);
            }
        }

        private static void CheckBinaryWriterTextLengthPrediction(BinaryWriter writer, char character, int charCount)
        {
            // predict bytes for charCount characters plus the length prefix
            string test = "";

            for (int i = 0; i < charCount; i++)
            {
                test += 'a';
            }

            CheckBinaryWriterTextLengthPrediction(writer, test);

        }

        public static void DoBinaryWriterTests()
        {
            var writer = new BinaryWriter(new MemoryStream(), s_UsedEncoding);

            // Lengths 0 to 999 cross the 128-byte prefix boundary, and under the default UTF-8
            // each 'a' is one byte, so character count equals byte count.
            for (int i = 0; i < 1000; i++)
            {
                CheckBinaryWriterTextLengthPrediction(writer, 'a', i);
            }
        }
    }
}
