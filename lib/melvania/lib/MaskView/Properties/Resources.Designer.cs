using System.Drawing;
using System.Globalization;
using System.Resources;
using System.ComponentModel;

namespace melvania.lib.MaskView.Properties
{
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if(object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager("melvania.lib.MaskView.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get{return resourceCulture;}
			set{resourceCulture = value;}
		}

		internal static Bitmap brightminus
		{
			get
			{
				object obj = ResourceManager.GetObject("brightminus", resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Bitmap brightplus
		{
			get
			{
				object obj = ResourceManager.GetObject("brightplus", resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Bitmap zoomin
		{
			get
			{
				object obj = ResourceManager.GetObject("zoomin", resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Bitmap zoomout
		{
			get
			{
				object obj = ResourceManager.GetObject("zoomout", resourceCulture);
				return (Bitmap)obj;
			}
		}

		internal static Bitmap zoomwindow1
		{
			get
			{
				object obj = ResourceManager.GetObject("zoomwindow1", resourceCulture);
				return (Bitmap)obj;
			}
		}
	}
}
