/*
 * Wraps a long tick count in its own type, with implicit conversions to and from long, increment,
 * decrement and comparison operators. Values are stored through the Bravibex Serializer under the
 * key "Value". INVALID marks -1 and TICKS_PER_SECOND gives 60 ticks per second.
 */
using UnityEngine;
using Bravibex;
using static Bravibex.Serializer;

// Value type wrapper
// Don't reuse types, be sure to show all used datatype information
// not by misusing a "base" type, because it strokes your ego doing so!
[System.Serializable]
public struct GameTicks : ISerializable
{
    public static int TICKS_PER_SECOND = 60;
    /// <summary>
    /// Built through the implicit long conversion.
    /// </summary>
    public static GameTicks INVALID = -1;

    [SerializeField]
    private long m_Value;

    public GameTicks(long value)
    {
        m_Value = value;
    }

    public static implicit operator GameTicks(long value)
    {
        return new GameTicks(value);
    }

    public static implicit operator long(GameTicks value)
    {
        return value.m_Value;
    }

    /// <summary>
    /// Works on the copy passed in and returns it incremented, and C# then assigns the result back
    /// to the operand.
    /// </summary>
    public static GameTicks operator ++(GameTicks value)
    {
        value.m_Value++;
        return value;
    }

    public static GameTicks operator --(GameTicks value)
    {
        value.m_Value--;
        return value;
    }

    public static bool operator >(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value > rhs.m_Value;
    }

    public static bool operator <(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value < rhs.m_Value;
    }

    public static bool operator ==(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value == rhs.m_Value;
    }

    public static bool operator !=(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value != rhs.m_Value;
    }

    /// <summary>
    /// A static overload that compares only the wrapped values.
    /// </summary>
    public static bool Equals(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value == rhs.m_Value;
    }

    public static bool operator >=(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value >= rhs.m_Value;
    }

    public static bool operator <=(GameTicks lhs, GameTicks rhs)
    {
        return lhs.m_Value <= rhs.m_Value;
    }

    public override string ToString()
    {
        return m_Value.ToString();
    }

    public void Serialize(Serializer io)
    {
        // Saved data is read back by the "Value" key, so renaming it breaks loading of existing
        // data.
        io.Serialize("Value", ref m_Value);
    }

    public string ToFullRecursiveContentString()
    {
        return "GameTicks (" + m_Value.ToString() + ")";
    }
}
