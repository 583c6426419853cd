using System;


using TypeDefs.Utils;


namespace TypeDefs.General {
	/// <summary>
	/// Daily ad-view counter checked against AdSettings.maxViewsPerDay.
	/// </summary>
	[Serializable]
	public class UserAd : Serializable<UserAd> {
		
		/// <summary>
		/// Clamped todayViews to 0, if new day
		/// </summary>
		public int todayViews {get;set;}
		
		/// <summary>
		/// Used to update todayViews if needed
		/// </summary>
		public DateTime lastView {get;set;}
		
	}
}
