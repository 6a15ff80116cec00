/*
 * Four private 64-bit fields named for process and thread handles and ids.
 */
namespace WeightScale
{
	internal struct PROCESS_INFORMATION
	{
		private long hProcess;

		private long hThread;

		private long dwProcessID;

		private long dwThreadID;
	}
}
