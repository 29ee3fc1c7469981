// Stand-in for the RotaryHeart SerializableDictionary package (an asset-store library): a plain Dictionary that Newtonsoft fills from a JSON object; not the package's code.
using System;
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    // The game subclasses this per key and value type; bundles give it as a JSON object keyed by the keys' names.
    [Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
