using System.Runtime.InteropServices;

namespace FixedStrings
{
	/* Fixed Length String */
	internal struct FixedStringBuffer
	{
		/* Text */
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 16 )]
		public string Text;
	}
}
