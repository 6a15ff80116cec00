/*
 * Holds private fields named for startup settings of a new process: desktop, title, window
 * position and size, fill, flags, show mode, and standard input, output and error handles.
 */
namespace WeightScale
{
	internal struct STARTUPINFO
	{
		private long cb;

		private string lpReserved;

		private string lpDesktop;

		private string lpTitle;

		private long dwX;

		private long dwY;

		private long dwXSize;

		private long dwYSize;

		private long dwXCountChars;

		private long dwYCountChars;

		private long dwFillAttribute;

		private long dwFlags;

		private int wShowWindow;

		private int cbReserved2;

		private long lpReserved2;

		private long hStdInput;

		private long hStdOutput;

		private long hStdError;
	}
}
