using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices.Core;

namespace EVNETO.Common.IJEApp
{
	/// <summary>
	/// Idle イベントを一時保留した後に実行するために, Idle 処理を管理するクラス
	/// </summary>
	class AppIdleManager
	{
		/// <summary>
		/// Lazily created on first use without locking, so it assumes every caller is on the CAD UI
		/// thread; the constructor hooks Idle exactly once.
		/// </summary>
		public static AppIdleManager Instance { get { if ( null == _idleManager ) _idleManager = new AppIdleManager(); return _idleManager; } }

		private List<EventHandler> _idleHanders = new List<EventHandler>();
		private static AppIdleManager _idleManager;

		private AppIdleManager()
		{
			Application.Idle += OnIdle;
		}

		/// <summary>
		/// アイドル時に実行するイベントを登録して, アイドルで実行する
		/// </summary>
		/// <param name="handler">アイドル時に実行するイベント</param>
		public void Regist( EventHandler handler )
		{
			if ( null == handler )
			{
				return;
			}
			// 同じイベントが既に保持されていない確認
			if ( _idleHanders.Contains( handler ) )
			{
				// Removing before re-adding moves a repeated handler to the end, so it runs once
				// per idle pass, after handlers queued before it.
				_idleHanders.Remove( handler );
			}
			// 新しい Handle でも イベントハンドラーを同時に実行することを防止
			_idleHanders.Add( handler );
		}

		void OnIdle( object sender, EventArgs e )
		{
			// [アイドル時に実行するイベント] に 保留されている Handle が存在する限り
			while ( _idleHanders.Any() )
			{
				// 保留した Handleを出し
				var handler = _idleHanders.First();
				// Dequeue before invoking so a handler that calls Regist during its own run is
				// queued again rather than lost; the loop drains everything, including such
				// re-registrations.
				_idleHanders.RemoveAt( 0 );
				// アイドル時に実行するイベントを実行
				handler( sender, e );
			}
		}
	}
}
