/*
 * Declares an attribute, stackable and inherited, that pairs a sample member name with a type, and
 * an owner-less sample class that marks the end of a stream.
 */
using System;

namespace melvania.lib.Streaming
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class DeclareSampleMember : Attribute
    {
        Type m_Type;
        string m_Name;
        public Type Type { get { return m_Type; } }
        public string Name { get { return m_Name; } }
        public DeclareSampleMember(string name, Type type)
        {
            m_Name = name;
            m_Type = type;
        }
    }
    public class EndOfStreamSample : CMediaSample
    {
        public EndOfStreamSample()
        { m_Owner = null; }
    }
}
