/*
 * Marks a method, at most once, with an optional text description; the hardware modules tag their
 * operations with it. Description stays empty when the parameterless constructor is used.
 */
using System;
using System.IO.Ports;
namespace norlania.hwlib.module
{
    /// <summary>
    /// Test method attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Method,
      Inherited = true,
      AllowMultiple = false)]
    public sealed class TestInvokeAttribute : Attribute
    {
        string description = "";

        public TestInvokeAttribute(string _description)
        {
            description = _description;
        }
        public TestInvokeAttribute()
        {
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }
}
