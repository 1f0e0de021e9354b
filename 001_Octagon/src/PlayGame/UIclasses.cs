/*
 * Holds UI node handles for the shield gauge, the stage result screen and the boss countdown, and
 * only BossTimer has behavior. It counts a millisecond span down each frame, writes minutes,
 * seconds and hundredths to its nodes, and switches named frames as time runs low.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary;

using OctagonLibrary.UI;

namespace Octagon.PlayGame
{
	/// <summary>
	/// シールドゲージ用
	/// </summary>
	public class ShieldGauge
	{
		public UISceneAdapter ShieldUI;
		public UINodeAdapter Value;
		public UINodeAdapter DrawValue;
		public UINodeAdapter RemitValue;
		public UINodeAdapter BG;
		public UINodeAdapter BG2;

		public NamedFrameData RanbleFrame;
		public NamedFrameData NoramlFrame;
	}

	/// <summary>
	/// ステージクリア時のリザルト画面用
	/// </summary>
	public class ResultScreen
	{
		public UISceneAdapter ResultUI;

		//各スコア値
		public UINodeAdapter StageBossScoreValue;
		public UINodeAdapter MaxChainScoreValue;
		public UINodeAdapter TimeScoreValue;
		public UINodeAdapter TotalBonusValue;

		//各スコアのカウント値
		public UINodeAdapter StageBossCountValue;
		public UINodeAdapter MaxChainCountValue;
		public UINodeAdapter TimeCountValue;

		public NamedFrameData OpenFrame;
		public NamedFrameData CloseFrame;
	}

	/// <summary>
	/// ボス戦時に表示するタイマー
	/// </summary>
	public class BossTimer
	{
		public UIManager manager;

		public UISceneAdapter UITimer;
		public UINodeAdapter Minutes;
		public UINodeAdapter Seconds;
		public UINodeAdapter Milliseconds;

		public NamedFrameData Normal;
		public NamedFrameData Danger;
		public NamedFrameData Danger2;
		public NamedFrameData FadeR;
		public NamedFrameData FadeW;

		public bool IsActive;
		public bool IsDanger;
		public TimeSpan timespan;

		public void Start(int time)
		{
			// time is in milliseconds; each call adds the scene to manager again.
			timespan = new TimeSpan(0, 0, 0, 0, time);
			IsActive = true;
			IsDanger = false;
			manager.AddTask(UITimer);
			UITimer.SetNamedFrame(Normal);
		}

		public void Updade(GameTime gametime)
		{
			if (IsActive)
			{
				timespan -= gametime.ElapsedGameTime;
				Minutes.Value = timespan.Minutes;
				Seconds.Value = timespan.Seconds;
				// Dividing by 10 shows hundredths of a second.
				Milliseconds.Value = timespan.Milliseconds / 10;
				// Danger is set once, on the first frame at or under 10 s. After that the later
				// branches run: Danger2 is reapplied each frame under 5 s, and Stop is called at
				// zero.
				if (timespan.TotalMilliseconds <= 10000 && !IsDanger)
				{
					UITimer.SetNamedFrame(Danger);
					IsDanger = true;
				}
				else if (timespan.TotalMilliseconds <= 5000 && timespan.TotalMilliseconds > 0)
				{
					UITimer.SetNamedFrame(Danger2);
				}
				else if (timespan.TotalMilliseconds <= 0)
				{
					Stop();
				}
			}
		}

		public void Stop()
		{
			IsActive = false;
			// A timer stopped with 30 s or less left fades with FadeR; one stopped earlier fades
			// with FadeW.
			if (timespan.TotalMilliseconds <= 30000)
			{
				UITimer.SetNamedFrame(FadeR);
			}
			else
			{
				UITimer.SetNamedFrame(FadeW);
			}
		}
	}
}
