/*
 * Marks a method with an optional text description; it applies only to methods, at most once each,
 * and is inherited by overrides.
 */
using System;

namespace norlania.hwlib.module
{
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public sealed class TestInvokeAttribute : Attribute
	{
		private string description = "";

		public TestInvokeAttribute(string _description)
		{
			description = _description;
		}

		public TestInvokeAttribute()
		{}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}
	}//class TestInvokeAttribute
}//namespace norlania.hwlib.module
