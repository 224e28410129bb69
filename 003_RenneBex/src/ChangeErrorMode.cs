using System;

namespace RenneBex
{
	/// <summary>
	/// Using-scope for the process error mode: the constructor sets the given mode (e.g. no critical-error
	/// box while a removable drive without media is touched), Dispose restores the mode that was in force before.
	/// </summary>
	internal sealed partial class ChangeErrorMode : IDisposable
	{
		private readonly uint m_OldMode;
		private bool m_Disposed;

		public ChangeErrorMode(ErrorModes mode)
		{
			m_OldMode = SetErrorMode((uint)mode);
		}

		public void Dispose()
		{
			if (m_Disposed)
				return;
			m_Disposed = true;
			SetErrorMode(m_OldMode);
		}
	}
}
