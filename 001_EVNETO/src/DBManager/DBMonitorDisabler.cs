/*
 * Turns off database monitoring on the DBTreeManager singleton for the life of a using block. The
 * constructor remembers the previous flag and Dispose restores it.
 */
using System;

namespace EVNETO.DBManager
{
	/// <summary>
	/// DB監視を不可能とする
	/// </summary>
	/// <remarks>using()で使うこと（Disposeフレームワークを利用して戻す）</remarks>
	public class DBMonitorDisabler : IDisposable
	{
		private bool? _original = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DBMonitorDisabler()
		{
			_original = DBTreeManager.Instance.DisableMonitoring;

			DBTreeManager.Instance.DisableMonitoring = true;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			//元の状態に戻す
			if ( _original.HasValue )
			{
				DBTreeManager.Instance.DisableMonitoring = _original.Value;

				// Clearing the saved value makes any later Dispose call do nothing.
				_original = null;
			}
		}
	}
}
