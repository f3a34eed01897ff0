/*
 * Keeps the shooting range's local high scores grouped by game type and difficulty, and runs a
 * rifle-zeroing exercise that has no high scores. HighScores loads the flat m_TopLocalScores list,
 * splits it into one list per type and difficulty, trims the touched list to five entries and
 * flattens it again before saving. Each ShootingRangeHighScore ranks itself only against scores of
 * the same type and difficulty. ShootingRangeGameZero gives the bore a random aim error at start.
 * Each frame it measures the last three impacts to decide whether the group is tight and centred
 * enough to count as zeroed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BulletEngine;

namespace ShootingRange
{
	#region HighScores

	public class HighScores
		: HighScoreManager<HighScores.ShootingRangeHighScore>
	{
		/// <summary>
		/// Together with HighScoreGameTypes, lists every bucket SeparateGameTypes creates; a stored
		/// score whose type or difficulty is missing here makes its dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private ShootingRangeGame.EGameDifficulty[] HighScoreDifficulties = new ShootingRangeGame.EGameDifficulty[] { ShootingRangeGame.EGameDifficulty.Beginner, ShootingRangeGame.EGameDifficulty.Easy, ShootingRangeGame.EGameDifficulty.Medium, ShootingRangeGame.EGameDifficulty.Hard };
		private ShootingRangeGame.EGameType[] HighScoreGameTypes = new ShootingRangeGame.EGameType[] { ShootingRangeGame.EGameType.RifleGolf, ShootingRangeGame.EGameType.TimeAttack, ShootingRangeGame.EGameType.ZombieHorde };
		public const int MaxHighScoreCount = 5;

		public HighScores(GameBase game)
			: base(game)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Update(DualGameTime gameTime)
		{
			base.Update(gameTime);
		}

		public class ShootingRangeHighScore : HighScoreBase
		{
			public ShootingRangeGame.EGameType GameType;
			public ShootingRangeGame.EGameDifficulty Difficulty;
			public string RifleUsed;
			public double Golf_TimeTaken;
			public double TimeAttack_TimeRemaining;
			public int TimeAttack_NumX;
			public float Zombies_ShotsFired;
			public double Zombies_TimeTaken;
		
			public ShootingRangeHighScore()
			{
			}

			/// <summary>
			/// Fills in only the identifying fields; the caller sets Score and the fields for the
			/// game type.
			/// </summary>
			public ShootingRangeHighScore(ShootingRangeGame game)
			{
				GameType = game.GameType;
				Difficulty = game.GameDifficulty;
				RifleUsed = game.ChosenRifle.Name;
			}

			/// <summary>
			/// Throws ArgumentException unless other is a ShootingRangeHighScore of the same type
			/// and difficulty. Golf negates the base result, so fewer shots rank higher. Time
			/// Attack breaks ties by more X hits, then more time remaining. Zombie Horde breaks
			/// ties by fewer shots fired (negated), then longer survival.
			/// </summary>
			public override int CompareTo(HighScoreManager<ShootingRangeHighScore>.HighScoreBase other)
			{
				if (!(other is ShootingRangeHighScore)) throw new ArgumentException();
				ShootingRangeHighScore rhs = other as ShootingRangeHighScore;
				if (rhs.GameType != GameType || rhs.Difficulty != Difficulty) throw new ArgumentException();
				int score = base.CompareTo(other);
				switch (GameType)
				{
				case ShootingRangeGame.EGameType.RifleGolf: score = -score; break;
				case ShootingRangeGame.EGameType.TimeAttack: if (score == 0) score = this.TimeAttack_NumX.CompareTo(rhs.TimeAttack_NumX); if (score == 0) score = this.TimeAttack_TimeRemaining.CompareTo(rhs.TimeAttack_TimeRemaining); break;
				case ShootingRangeGame.EGameType.ZombieHorde: if (score == 0) score = -Zombies_ShotsFired.CompareTo(rhs.Zombies_ShotsFired); if (score == 0) score = Zombies_TimeTaken.CompareTo(rhs.Zombies_TimeTaken); break;
				}
				return score;
			}

			public override string ToString()
			{
				string statement = "";
				switch (GameType)
				{
				case ShootingRangeGame.EGameType.TimeAttack: statement = string.Format("{0} points, {1} X, {2:F1}s remaining", Score, TimeAttack_NumX, TimeAttack_TimeRemaining); break;
				case ShootingRangeGame.EGameType.RifleGolf: statement = string.Format("{0} shots, {1:F1}s taken", Score, Golf_TimeTaken); break;
				case ShootingRangeGame.EGameType.ZombieHorde: statement = string.Format("{0} zombies killed, {1} shots, {2:F0}s survived", Score, Zombies_ShotsFired, Zombies_TimeTaken); break;
				default: statement = "Unexpected HighScore game type"; break;
				}
				// The rifle name is appended only when it is present.
				if (!string.IsNullOrEmpty(RifleUsed)) statement += " (" + RifleUsed + ")";
				return statement;
			}
		}
		
		private class HighScoreDict : Dictionary<ShootingRangeGame.EGameType, Dictionary<ShootingRangeGame.EGameDifficulty, List<ShootingRangeHighScore>>>
		{ }

		/// <summary>
		/// Pre-creates an empty list for every listed type and difficulty, so a lookup for any
		/// listed pair succeeds even with no saved scores.
		/// </summary>
		private HighScoreDict SeparateGameTypes()
		{
			HighScoreDict dict = new HighScoreDict();
			foreach (ShootingRangeGame.EGameType gameType in HighScoreGameTypes)
			{
				Dictionary<ShootingRangeGame.EGameDifficulty, List<ShootingRangeHighScore>> dictDifficulty = new Dictionary<ShootingRangeGame.EGameDifficulty, List<ShootingRangeHighScore>>();
				foreach (ShootingRangeGame.EGameDifficulty difficulty in HighScoreDifficulties)
				{
					dictDifficulty[difficulty] = new List<ShootingRangeHighScore>();
				}
				dict[gameType] = dictDifficulty;
			}
			foreach (ShootingRangeHighScore hs in m_TopLocalScores)
			{
				dict[hs.GameType][hs.Difficulty].Add(hs);
			}
			return dict;
		}

		/// <summary>
		/// Rebuilds the flat list by prepending each bucket in turn, so the bucket order is
		/// reversed while each bucket keeps its internal order.
		/// </summary>
		private void CombineGameTypes(HighScoreDict dict)
		{
			m_TopLocalScores = new List<ShootingRangeHighScore>();
			foreach (Dictionary<ShootingRangeGame.EGameDifficulty, List<ShootingRangeHighScore>> dictDifficulty in dict.Values)
			{
				foreach (List<ShootingRangeHighScore> list in dictDifficulty.Values)
				{
					m_TopLocalScores.InsertRange(0, list);
				}
			}
		}

		/// <summary>
		/// Trial mode saves nothing. Scores are reloaded first so the new entry merges with what is
		/// stored for that player.
		/// </summary>
		public override bool SaveHighScore(ShootingRangeHighScore highScore, PlayerIndex playerIndex)
		{
			if (GameBase.IsTrialMode) return false;
			LoadAllHighScores(playerIndex);
			GamePlayerData data = Game.GetPlayerData(playerIndex);
			if (data != null) highScore.GamerTag = data.GamerTag;

			HighScoreDict dict = SeparateGameTypes();
			List<ShootingRangeHighScore> list = dict[highScore.GameType][highScore.Difficulty];
			list.Add(highScore);
			// After the sort, the loop drops entries from the front of Compare's order until five
			// remain. Reverse then stores the survivors back to front. Example: six sorted entries
			// s1..s6 become s6,s5,s4,s3,s2.
			list.Sort(HighScoreBase.Compare);
			while (list.Count > MaxHighScoreCount)
			{
				list.RemoveAt(0);
			}
			list.Reverse();
			CombineGameTypes(dict);

			bool result = SaveAllHighScores(playerIndex);
			return result;
		}

		/// <summary>
		/// Returns true with the bucket whenever loading succeeds and the pair is listed, even if
		/// that bucket is empty. Otherwise it returns false with a new empty list.
		/// </summary>
		public bool GetHighScores(ShootingRangeGame.EGameType gameType, ShootingRangeGame.EGameDifficulty difficulty, PlayerIndex playerIndex, out List<ShootingRangeHighScore> highScores)
		{
			bool hasScores = LoadAllHighScores(playerIndex);
			if (hasScores)
			{
				HighScoreDict dict = SeparateGameTypes();
				if (dict.ContainsKey(gameType) && dict[gameType].ContainsKey(difficulty))
				{
					// The list comes from a dictionary built for this call, so adding or removing
					// items does not change m_TopLocalScores.
					highScores = dict[gameType][difficulty];
					return true;
				}
			}
			// no correct score found, return empty list
			highScores = new List<ShootingRangeHighScore>();
			return false;
		}
	}

	#endregion HighScores

	#region ShootingRangeGameZero

	class ShootingRangeGameZero : ShootingRangeGame
	{
		/// <summary>
		/// In radians; this sets the bound for the random bore offset applied in Initialize.
		/// </summary>
		const float maxInaccuracyAngle = 0.005f;
		private float m_AngleNeeded; // the angle the shots must remain inside
		/// <summary>
		/// Multiplies the rifle's accuracy to give the allowed group size, so a group may be 1.5
		/// times the rifle's rated spread.
		/// </summary>
		private float m_AccuracyRatioNeeded = 1.5f;
		private Vector3 m_GroupCentroid = Vector3.Zero;
		private bool m_GoodGroup;
		private int m_GroupCount;
		private float m_GroupSize;
		private bool m_IsZeroed;

		/// <summary>
		/// The target is placed at the rifle's own zero distance.
		/// </summary>
		public ShootingRangeGameZero(PlayerIndex launchPlayer, EGameDifficulty gameDifficulty, Rifle.RifleProperties chosenRifle)
			: base(launchPlayer, EGameType.ZeroRifle, gameDifficulty, chosenRifle, chosenRifle.ZeroDistance, Target.EStyle.Grid, 0)
		{
			m_EnableBulletCamSuperSloMo = false;
		}

		public override void Initialize()
		{
			base.Initialize();
			Random rand = new Random();
			// rand.Next() % 1025 - 512 lies in -512..512, so each axis gets an offset in ±0.005
			// rad. For example, a remainder of 768 gives 256/512 = 0.5, which is 0.0025 rad.
			float angularInaccuracyX = (1f * maxInaccuracyAngle) * (rand.Next() % 1025 - 512) / 512f;
			float angularInaccuracyY = (1f * maxInaccuracyAngle) * (rand.Next() % 1025 - 512) / 512f;
			m_Rifle.ChangeBoreAimOffsetAngle(angularInaccuracyX, angularInaccuracyY);
			m_AngleNeeded = ChosenRifle.AccuracyRadians * m_AccuracyRatioNeeded;
		}

		public override void Update(DualGameTime gameTime)
		{
			// Cleared every frame so the zeroed state depends only on the current three impacts.
			m_IsZeroed = false;
			BulletImpact[] recentImpacts = m_Target.GetRecentImpacts(3, true);
			m_GroupCount = recentImpacts.Length;
			// With fewer than three impacts, the group size is infinite, so the HUD hides the
			// group lines.
			if (m_GroupCount < 3)
			{
				m_GroupSize = float.PositiveInfinity;
				m_GroupCentroid = Vector3.Zero;
				m_GoodGroup = false;
			}
			else
			{
				Vector2 v1 = new Vector2(recentImpacts[0].Position.X, recentImpacts[0].Position.Y);
				Vector2 v2 = new Vector2(recentImpacts[1].Position.X, recentImpacts[1].Position.Y);
				Vector2 v3 = new Vector2(recentImpacts[2].Position.X, recentImpacts[2].Position.Y);
				// Only X and Y are used, so the group is measured in the target plane.
				m_GroupSize = CalcMinBoundingCircleDiameter(v1, v2, v3);
				m_GroupCentroid = (recentImpacts[0].Position + recentImpacts[1].Position + recentImpacts[2].Position) / 3f;
			}
			// Group size over distance is its angular size. For example, 0.05 m at 100 m is 0.0005
			// rad, or 0.5 mil.
			if (m_GroupSize / m_TargetDist < m_AngleNeeded) m_GoodGroup = true;
			// The centroid must lie within 0.000075 rad on each axis; at 100 m that is 7.5 mm from
			// the origin of the impact coordinates.
			if (m_GoodGroup && Math.Abs(m_GroupCentroid.X / m_TargetDist) < 0.000075f && Math.Abs(m_GroupCentroid.Y / m_TargetDist) < 0.000075f) m_IsZeroed = true;

			// Update base stuff
			base.Update(gameTime);
		}
		protected override void DrawGameHUD(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
		{
			base.DrawGameHUD(spriteBatch, graphicsDevice);

			Point topCenter = new Point((graphicsDevice.Viewport.TitleSafeArea.Left + graphicsDevice.Viewport.TitleSafeArea.Width / 2), graphicsDevice.Viewport.TitleSafeArea.Top);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			// The instructions are hidden while following a bullet.
			if (ViewMode != EViewMode.BulletCam)
			{
				string s = string.Format("Zero this rifle for {0:F0} m. Fire 3-shot groups aimed at the center. Use D-Pad to adjust aim.", m_TargetDist);
				GameShell.DrawJustifiedText(s, topCenter, GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);
				s = string.Format("{0}/{1} shots placed", m_GroupCount, 3);
				GameShell.DrawJustifiedText(s, new Point(topCenter.X, topCenter.Y + 30), GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);
				if (m_GroupSize < float.PositiveInfinity)
				{
					// Metres are multiplied by 100 for centimetres; radians are multiplied by 1000
					// for mils.
					s = string.Format("Group size: {0:F0} cm ({1:F2} mil, need <= {2:F2} mil)", 100 * m_GroupSize, 1000 * m_GroupSize / m_TargetDist, 1000 * m_AngleNeeded);
					GameShell.DrawJustifiedText(s, new Point(topCenter.X, topCenter.Y + 50), GameShell.ETextJustify.CenterTop, Color.White, spriteBatch);
					s = string.Format((m_IsZeroed ? "Zeroed" : "Deviation") + ": {0:F0} cm {1}, {2:F0} cm {3}", Math.Abs(100 * m_GroupCentroid.X), m_GroupCentroid.X >= 0 ? "right" : "left", Math.Abs(100 * m_GroupCentroid.Y), m_GroupCentroid.Y >= 0 ? "up" : "down");
					GameShell.DrawJustifiedText(s, new Point(topCenter.X, topCenter.Y + 70), GameShell.ETextJustify.CenterTop, m_IsZeroed ? Color.LightGreen : Color.White, spriteBatch);
				}
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Returns the longest side unless the triangle is acute, in which case it returns the
		/// circumcircle diameter abc / (2·area), with the area from Heron's formula. Example: sides
		/// 3, 4, 5 give 9+16+25 = 50, which is not above 2·25, so the result is 5. An equilateral
		/// side of 1 gives about 1.155.
		/// </summary>
		protected float CalcMinBoundingCircleDiameter(Vector2 vA, Vector2 vB, Vector2 vC)
		{
			Vector2 vAB = vA - vB;
			Vector2 vAC = vA - vC;
			Vector2 vBC = vB - vC;
			float _dAB = vAB.Length();
			float _dAC = vAC.Length();
			float _dBC = vBC.Length();

			float _dmax = Math.Max(_dAB, Math.Max(_dAC, _dBC));
			float _result = _dmax;
			double _p = (_dAB + _dAC + _dBC) / 2.0f;

			// an acute triangle needs its circumcircle; otherwise the longest side is the diameter
			if (_p > 0 && _dAB * _dAB + _dAC * _dAC + _dBC * _dBC > 2 * _dmax * _dmax)
			{
				double _numerator = _dAB * _dAC * _dBC;
				double _denominator = 2.0 * Math.Sqrt(_p * (_p - _dAB) * (_p - _dAC) * (_p - _dBC));
				// A zero area from rounding would divide by zero, so the longest side is kept
				// instead.
				if (_denominator > 0)
				{
					_result = (float)(_numerator / _denominator);
				}
			}
			return _result;
		}

		protected override bool AllowDropTable()
		{
			return false;
		}

		/// <summary>
		/// This must stay empty: the zero game type is not among HighScores' buckets, so saving it
		/// there would throw.
		/// </summary>
		protected override void SaveHighScore()
		{
			// no high scores in this game
		}
	}

	#endregion
}
