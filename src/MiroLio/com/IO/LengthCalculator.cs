using System;

namespace MiroLio.com.IO
{
	/// <summary>
	/// Hands on the bytes a LockedBuffer gives it and counts them; it is done once the end of the
	/// input was given and every byte was read out.
	/// </summary>
	public class LengthCalculator
	{
		byte[] input;
		int inputOffset;
		int inputCount;
		long length;
		bool ended;
		bool faulted;

		public long Length { get { return length; } }

		public bool IsDone { get { return ended && inputCount == 0; } }

		public bool IsFaulted { get { return faulted; } }

		public bool NeedsFlush { get { return !ended && inputCount == 0; } }

		/// <summary>
		/// Takes the next input; a count of 0 marks its end, a negative count (a stream that broke
		/// its contract) faults the calculator.
		/// </summary>
		public void SetInput(byte[] data, int count)
		{
			if (count < 0)
			{
				faulted = true;
				return;
			}
			input = data;
			inputOffset = 0;
			inputCount = count;
			if (count == 0)
			{
				ended = true;
			}
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			int read = Math.Min(count, inputCount);
			if (read > 0)
			{
				Array.Copy(input, inputOffset, buffer, offset, read);
				inputOffset += read;
				inputCount -= read;
				length += read;
			}
			return read;
		}
	}
}
