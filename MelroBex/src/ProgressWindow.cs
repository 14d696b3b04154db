using System;

namespace MelroBex
{
	/// <summary>
	/// Base class for a progress window driven by integer commands. HandleCommand maps 10 to Show,
	/// 11 to NewPhase, 12 to SetValue and 13 to Hide, with arguments taken from ProgressWindowInfo.
	/// </summary>
	public abstract class ProgressWindow
	{
		protected abstract int Show(string aTitle, int aPhases);
		protected abstract int NewPhase(string aPhaseTitle);
		protected abstract bool SetValue(double aValue, double aMinValue, double aMaxValue);
		protected abstract int Hide();

		internal int HandleCommand(ProgressWindowInfo aInfo, int aCommand)
		{
			try
			{
				switch (aCommand)
				{
					case 10:
						return Show(aInfo.iTitle, aInfo.iPhases);
					case 11:
						return NewPhase(aInfo.iPhaseTitle);
					case 12:
						// A true result is reported as 0 and a false one as -2; unknown commands
						// fall through to -1, and an exception returns its HResult.
						return SetValue(aInfo.iPhaseValue, aInfo.iPhaseMin, aInfo.iPhaseMax) ? 0 : -2;
					case 13:
						return Hide();
					default:
						break;
				}
			}
			catch (Exception e)
			{
				return e.HResult;
			}
			return -1;
		}
	}

}
