using UnityEngine;

namespace Beldero.Utils
{
	public static class PlatformUtils
	{
		// Screen.dpi is 0 when the device does not tell it: the Android baseline density then
		const float DefaultDpi = 160f;

		/// <summary>
		/// Screen pixels per centimetre
		/// </summary>
		public static float PixelsPerCm
		{
			get
			{
				float dpi = Screen.dpi;
				if( dpi <= 0 ){
					dpi = DefaultDpi;
				}
				return dpi / 2.54f;
			}
		}
	}
}
