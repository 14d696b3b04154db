/*
 * Wraps a native configuration object whose handle is created in the constructor and deleted in
 * the finalizer. The named properties read fixed settings by index 0 to 7 through SolveriaCommon,
 * while GetProperty, GetBoolProperty and SetProperty look settings up by name on the same handle.
 * Init is static, takes an ini file path and uses no instance.
 */
using System;

namespace MelroBex
{
	public class Config
	{
		/// <summary>
		/// Native handle owned by this instance; the class has no Dispose, so only the finalizer
		/// releases it.
		/// </summary>
		readonly IntPtr mImpl;

		public string IFCFBFile { get => SolveriaCommon.Config_GetSetting(mImpl, 0);  }
		public string TexturesDir { get => SolveriaCommon.Config_GetSetting(mImpl, 1);  }
		public string ObjectsDir { get => SolveriaCommon.Config_GetSetting(mImpl, 2);  }
		public string ProgramDataSolveRiaPath { get => SolveriaCommon.Config_GetSetting(mImpl, 3);  }
		public string UserDataDir { get => SolveriaCommon.Config_GetSetting(mImpl, 4);  }
		public string CEFBinaryPath { get => SolveriaCommon.Config_GetSetting(mImpl, 5);  }
		public string DLLPath { get => SolveriaCommon.Config_GetSetting(mImpl, 6);  }
		public string LocalizationDirPath { get => SolveriaCommon.Config_GetSetting(mImpl, 7);  }

		public Config()
		{
			mImpl = SolveriaCommon.Config_Create();
		}

		~Config()
		{
			SolveriaCommon.Config_Delete(mImpl);
		}

		public string GetProperty(string propertyName)
		{
			return SolveriaCommon.Config_GetProperty(mImpl, propertyName);
		}

		public bool GetBoolProperty(string propertyName, bool defaultValue)
		{
			return SolveriaCommon.Config_GetBoolProperty(mImpl, propertyName, defaultValue);
		}

		public bool SetProperty(string propertyName, string value)
		{
			return SolveriaCommon.Config_SetProperty(mImpl, propertyName, value);
		}

		public static void Init(string iniFile)
		{
			SolveriaCommon.Config_Initialize(iniFile);
		}
	}

}
