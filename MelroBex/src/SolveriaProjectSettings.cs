/*
 * Abstract project settings that read and write system properties through completion callbacks,
 * plus an in-memory version that keeps only the last written object.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	public abstract class ProjectSettings
	{
		public abstract void ReadSystemProperties(JsonCompletedCallback aCallback);

		public abstract void WriteSystemProperties(JObject properties, IntCompletedCallback aCallback);

		public abstract bool GetCoordinateSystemOffset(out TPoint3D offset);
	}

	public class ProjectSettingsMemory
		: ProjectSettings
	{
		/// <summary>
		/// Null until the first write, so a read before any write completes with null and status 0.
		/// </summary>
		JObject storedProperties;

		/// <summary>
		/// Never supplies an offset: it always returns false with a default point.
		/// </summary>
		public override bool GetCoordinateSystemOffset(out TPoint3D offset)
		{
			offset = new TPoint3D();
			return false;
		}

		public override void ReadSystemProperties(JsonCompletedCallback aCallback)
		{
			aCallback.Completed(storedProperties, 0);
		}

		public override void WriteSystemProperties(JObject properties, IntCompletedCallback aCallback)
		{
			storedProperties = properties;
			aCallback.Completed(0);
		}
	}

}
