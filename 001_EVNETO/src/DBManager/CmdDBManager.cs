/*
 * Registers three modal host commands in the EVNETO group. They show and activate, close, or reset
 * the database manager held by the DBTreeManager singleton. Each command logs its name first, and
 * any exception it raises is caught and logged as an error, so it does not reach the host.
 */
using Valrolio.Quavirel.Runtime;
using log4net;

namespace EVNETO.DBManager
{
	/// <summary>
	/// DBマネージャコマンドクラス
	/// </summary>
	public class CmdDBManager : EVNETO.Common.BaseCommand
	{
		/// <summary>
		/// DBマネージャを表示する
		/// </summary>
		[CommandMethod( "EVNETO", "DBManager", CommandFlags.Modal )]
		override
		public void OnCommand()
		{
			try
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info( "コマンドDBManager" );

				// Showing comes before activation, and both calls go to the same singleton
				// instance.
				DBTreeManager.Instance.ShowWindow();
				DBTreeManager.Instance.ActivateDBManager();
			}
			catch ( System.Exception ex )
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error( "DBマネージャ表示エラー", ex );
			}
		}

		/// <summary>
		/// DBマネージャを終了する
		/// </summary>
		[CommandMethod( "EVNETO", "CloseDBManager", CommandFlags.Modal )]
		public void ClosePalette()
		{
			try
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info( "コマンドCloseDBManager" );

				DBTreeManager.Instance.Close();
			}
			catch ( System.Exception ex )
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error( "DBマネージャ終了エラー", ex );
			}
		}

		/// <summary>
		/// DBマネージャをリセットする
		/// </summary>
		[CommandMethod( "EVNETO", "ResetDBManager", CommandFlags.Modal )]
		public void ResetDBTree()
		{
			try
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info( "コマンドResetDBManager" );

				// Reset acts on the same singleton that the show and close commands use.
				DBTreeManager.Instance.ResetTree();
			}
			catch ( System.Exception ex )
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error( "DBマネージャリセットエラー", ex );
			}
		}
	}
}
