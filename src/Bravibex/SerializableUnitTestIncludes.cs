/*
 * Small test types for the serializer: one plain ISerializable holding a single int, and an
 * abstract polymorphic base with two subclasses that carry one and two ints. Each passes its
 * fields by ref to Serializer.Serialize with a name and a per-field number, so the same method
 * both writes and reads them. Each type prints its values for comparing results.
 */
namespace Bravibex
{
    //! unit tests of the serialize lib - these clsses are really simple but binary serialized
    #region SimpleSerializable

    public class UT_SimpleSerializable : Serializer.ISerializable
    {
        /// <summary>
        /// This default differs from the defaults in the other test classes (1, 3, 5, 6), so a
        /// printed string shows which fields kept their defaults.
        /// </summary>
        int m_MyInt = 1;

        public UT_SimpleSerializable() { }
        public UT_SimpleSerializable(int value)
        {
            m_MyInt = value;
        }

        public void Serialize(Serializer serializer)
        {
            // write with prefix 2
            serializer.Serialize("m_MyInt", ref m_MyInt, 2);
        }

        public override string ToString()
        {
            return ToFullRecursiveContentString();
        }

        public string ToFullRecursiveContentString()
        {
            return "SimpleSerializable(" + m_MyInt.ToString() + ")";
        }
    };
    #endregion SimpleSerializable

    #region Poly

    public abstract class UT_IPolyBase : Serializer.ISerializablePolymorphic
    {
        public abstract UT_PolyType GetPolyType();
        /// <summary>
        /// Casts the subclass's UT_PolyType to int; Sub1 and Sub2 return different enum members, so
        /// the two types are told apart by this value.
        /// </summary>
        public int GetTypeEnum()
        {
            return (int)GetPolyType();
        }

        public abstract void Serialize(Serializer serializer);

        public abstract string ToFullRecursiveContentString();
    }

    public class UT_PolySub1 : UT_IPolyBase
    {
        public UT_PolySub1() { }
        public UT_PolySub1(int value)
        {
            m_MyInt = value;
        }

        int m_MyInt = 3;

        public override UT_PolyType GetPolyType()
        {
            return UT_PolyType.UT_PolyTypeSub1;
        }

        public override void Serialize(Serializer serializer)
        {
            // write with prefix 4
            serializer.Serialize("m_MyInt", ref m_MyInt, 4);
        }

        public override string ToString()
        {
            return ToFullRecursiveContentString();
        }

        public override string ToFullRecursiveContentString()
        {
            return "Sub1(" + m_MyInt.ToString() + ")";
        }

    };

    public class UT_PolySub2 : UT_IPolyBase
    {
        public UT_PolySub2() { }
        public UT_PolySub2(int valueA, int valueB)
        {
            m_MyIntA = valueA;
            m_MyIntB = valueB;
        }

        int m_MyIntA = 5;
        int m_MyIntB = 6;

        public override UT_PolyType GetPolyType()
        {
            return UT_PolyType.UT_PolyTypeSub2;
        }

        public override void Serialize(Serializer serializer)
        {
            // write with prefix 7
            serializer.Serialize("m_MyIntA", ref m_MyIntA, 7);
            // Fields are visited in the order A then B, with numbers 7 and 8. A default instance
            // prints as Sub2(5 6).
            serializer.Serialize("m_MyIntB", ref m_MyIntB, 8);
        }

        public override string ToString()
        {
            return ToFullRecursiveContentString();
        }

        public override string ToFullRecursiveContentString()
        {
            return "Sub2(" + m_MyIntA.ToString() + " " + m_MyIntB.ToString() + ")";
        }

    };

    #endregion Poly

}
