/*
 * Extends the host's object right-click menu. Add groups menu items by entity type into one
 * extension object per type, Attach registers every group with the host, and Detach removes the
 * same groups. Clicking an item queues the stored command name on the active document, prefixed
 * with "_." and ending in a space.
 */
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Windows;
using Application = Valrolio.Quavirel.ApplicationServices.Application;

namespace EVNETO.Common.IJEApp
{
	#region パブリッククラス
	/// <summary>
	/// 図面上でコンテキストメニュー（shiftキー押下+▲あるいは▼マウスボタン押下）により表示される瞬間メニューを拡張するクラスです。
	/// </summary>
	public class ExtendContextMenu
	{
		public ExtendContextMenu()
		{
		}

		/// <summary>
		/// コンテキストメニューを拡張する
		/// </summary>
		public void Attach()
		{
			// Registers one extension object per type. Each RXClass is disposed right after
			// registration.
			if ( _aryCmd.Count > 0 )
			{
				foreach ( KeyValuePair<Type, ContextMenuExtension> pair in _aryCmd )
				{
					using ( RXClass rxClass = RXObject.GetClass( pair.Key ) )
					{
						Application.AddObjectContextMenuExtension( rxClass, pair.Value );
					}
				}
			}
		}

		/// <summary>
		/// コンテキストメニューの拡張を解除する
		/// </summary>
		public void Detach()
		{
			if ( _aryCmd.Count > 0 )
			{
				foreach ( KeyValuePair<Type, ContextMenuExtension> pair in _aryCmd )
				{
					using ( RXClass rxClass = RXObject.GetClass( pair.Key ) )
					{
						Application.RemoveObjectContextMenuExtension( rxClass, pair.Value );
					}
				}
			}
		}

		/// <summary>
		/// 拡張コンテキストメニューを登録する
		/// </summary>
		/// <param name="type">対象クラスのタイプ</param>
		/// <param name="title">登録するメニューのタイトル</param>
		/// <param name="command">実行するコマンド</param>
		public void Add( Type type, string title, string command )
		{
			var item = new MenuItem( title );
			// The command string is captured at Add time. The document is resolved at click time,
			// so the command always runs in the currently active drawing.
			item.Click += ( sender, e ) =>
			 {
				 var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
				 doc.SendStringToExecute( string.Format( "_.{0} ", command ), true, false, false );
			 };

			// The first item for a type creates its extension object, and later items for the same
			// type are appended to it, so one type can carry several entries.
			if ( !_aryCmd.ContainsKey( type ) )
			{
				_aryCmd.Add( type, new ContextMenuExtension() );
			}
			_aryCmd[ type ].MenuItems.Add( item );
		}

		#region private
		/// <summary>
		/// Detach removes exactly the objects held here.
		/// </summary>
		private Dictionary<Type, ContextMenuExtension> _aryCmd = new Dictionary<Type, ContextMenuExtension>();
		#endregion

	}
	#endregion
}
