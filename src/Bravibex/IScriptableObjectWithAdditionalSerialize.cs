/*
 * Lets a ScriptableObject keep extra fields that Unity does not serialize itself by packing them
 * into a hidden byte array. Before Unity serializes the asset, the subclass's AdditionalSerialize
 * writes its fields through a saving Serializer and the result is stored in m_SerializedBlob.
 * After Unity deserializes the asset, the same method reads the fields back through a loading
 * Serializer. An exception in either direction is logged and the blob is dropped.
 */
using System;
using UnityEngine;


namespace Bravibex
{
    //! automates serialize/deserialize of own fields in a ScriptableObject. 
    //! Relies on m_SerializedBlob to store your data.
    //! ScriptableObject.CreateInstance does not call OnAfterDeserialize unless you call 
    //! obj.OnAfterDeserialize();
    //! obj.OnBeforeSerialize();
    public abstract class IScriptableObjectWithAdditionalSerialize : ScriptableObject, ISerializationCallbackReceiver
    {
        // hidden in inspector
        [HideInInspector]
        [SerializeField]
        private byte[] m_SerializedBlob;

        public abstract void AdditionalSerialize(Serializer serializer);

        public abstract string ToFullRecursiveContentString();

        public void OnBeforeSerialize()
        {
            try
            {
                Serializer serializer = new Serializer();
                serializer.BeginSaving();
                // One method serves both directions; the Serializer set up by BeginSaving or
                // BeginLoading decides whether the subclass's fields are written or read.
                AdditionalSerialize(serializer);
                m_SerializedBlob = serializer.EndSaving();
            }
            catch (Exception e)
            {
                Debug.LogError("Serializing " + GetType() + ": " + e.Message);
                // On failure the blob becomes null, so a failed save leaves no earlier blob behind
                // for the next load to read.
                ClearAllSerializedData();
            }
        }

        public void OnAfterDeserialize()
        {
            try
            {
                Serializer serializer = new Serializer();
                serializer.BeginLoading(m_SerializedBlob, false);
                AdditionalSerialize(serializer);
                serializer.EndLoading();
            }
            catch (Exception e)
            {
                Debug.LogError("Serializing " + GetType() + ": " + e.Message);
                // A failed load also discards the blob, so the next OnBeforeSerialize replaces it
                // with whatever the fields now hold.
                ClearAllSerializedData();
            }
        }

        // helps in debugging
        public byte[] GetSerializedBlob()
        {
            return m_SerializedBlob;
        }


        /// <summary>
        /// Runs the same save as OnBeforeSerialize but returns a readable dump of the bytes instead
        /// of storing them. m_SerializedBlob changes only if saving fails; it is then cleared and
        /// an empty string is returned.
        /// </summary>
        public string TrySaveAndGetReadableBlob(bool dumpToFile)
        {
            
            try
            {
                Serializer serializer = new Serializer();
                serializer.BeginSaving();
                AdditionalSerialize(serializer);
                string readable = Serializer.ToDebugString(serializer.EndSaving());

                if (dumpToFile)
                {
                    SerializeDebugHelper.WriteToParserDebugFile(readable);
                }
                return readable;
            }
            catch (Exception e)
            {
                Debug.LogError("Serializing " + GetType() + ": " + e.Message);
                ClearAllSerializedData();
            }            
            return "";
        }

        // discard the serialized data on load error
        public void ClearAllSerializedData(bool useEmptyArray = false)
        {
            if (useEmptyArray)
            {
                m_SerializedBlob = new byte[0];
            }
            else
            {
                m_SerializedBlob = null;
            }
        }

    }
}
