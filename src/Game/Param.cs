/*
 * Compile-time constants for the game: version string, trial flag, timings in seconds, a log cap
 * and a 1280 by 720 screen.
 */
namespace Game {
	public static class Param {
		public const string VERSION = "1.0.0";
		
		//体験版
		public const bool TRIAL_VERSION = true;
		
		//シーン切り替えのフェード（秒）
		public const float TRANSITION_DURATION = 0.5f;
		
		//オートでクリックを待つ秒数（0はスキップ）
		public const float NOVEL_AUTO_SPEED = 1.5f;
		
		//ログに残す断片の数
		public const int NOVEL_LOG_MAX = 200;
		
		public const int SCREEN_WIDTH = 1280;
		public const int SCREEN_HEIGHT = 720;
	}
}
