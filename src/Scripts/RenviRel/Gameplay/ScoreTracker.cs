using System;
using UnityEngine;

namespace RenviRel.Gameplay
{
	/// <summary>
	/// Total score is the base score plus the buffer times the multiplier. The buffer is folded
	/// into the base once it has gone unchanged for the flush delay.
	/// </summary>
	public class ScoreTracker
	{
		// Score buffer will be flushed after this amount of time passes. 
		private float scoreBufferFlushDelay = 2f;

		private int scoreWithoutBuffer;
		private int scoreBuffer;
		private int scoreMultiplier = 1;
		private float currentScoreBufferFlushDelayTime;

		/// <summary>
		/// Indicates whether the score multiplier will be reset to 1, after the score buffer is flushed.
		/// Multiply bonuses are applied to the score buffer only.
		/// </summary>
		public bool ResetMultiplierAfterBufferFlush;

		/// <summary>
		/// Notifies subscribers that the score has changed.
		/// This DOES NOT include changes to the score buffer.
		/// To notify subscribers of changes to the score buffer only,
		/// subscribe to the OnScoreBufferChanged event.
		/// </summary>
		public Action<int> OnScoreChanged;

		/// <summary>
		/// Notifies subscribers that the score buffer has changed.
		/// </summary>
		public Action<int> OnScoreBufferChanged;

		/// <summary>
		/// Notifies subscribers the multipier has changed.
		/// Note that this only refers to the multiplier that is applied to the
		/// score buffer, not the 'main' score.
		/// </summary>
		public Action<int> OnMultiplierChanged;

		/// <summary>
		/// Score WITHOUT the score buffer.
		/// </summary>
		public int ScoreWithoutBuffer { get { return scoreWithoutBuffer; } }

		/// <summary>
		/// Current score, WITH the  score buffer.
		/// </summary>
		public int Score
		{
			get { return CalculateScore(); }
			set { SetScore(value); }
		}


		/// <summary>
		/// Contains score changes that may alter the 'main' score (i.e. 'Score' property),
		/// but cannot be changed at will by the simply setting the 'Score' property.
		/// 
		/// When the buffer is flushed, the content is transferred
		/// into the 'main' score (i.e. the backing field of the 'Score' property).
		/// The latter scenario occurs after a certain amount of time passes  since a change has been made to the buffer,
		/// i.e. a score change has been made while using the AddScore method.
		/// 
		/// This allows for showing a player a
		/// real time-calculated score while maintaining ease of implementation.
		/// </summary>
		private int ScoreBuffer
		{
			get { return scoreBuffer; }
			set { SetScoreBuffer(value); }
		}

		/// <summary>
		/// Seconds it take for the score buffer to be flushed automatically.
		/// </summary>
		public float ScoreBufferFlushDelay
		{
			get { return scoreBufferFlushDelay; }
			set { scoreBufferFlushDelay = value; }
		}


		public int ScoreMultiplier
		{
			get { return scoreMultiplier; }
			set { SetMultiplier(value); }
		}
		

		public void Update()
		{
			UpdateScore();
		}

		/// <summary>
		/// Checks whether the score buffer needs to be flushed and flushes it if necessary.
		/// </summary>
		private void UpdateScore()
		{
			// An empty buffer accumulates no time, so the timer only runs while points are
			// pending.
			if (ScoreBuffer == 0) return;
			// Every buffer write resets this timer to zero. A flush therefore needs a full delay
			// with no buffer changes.
			currentScoreBufferFlushDelayTime += Time.deltaTime;

			if (currentScoreBufferFlushDelayTime >= scoreBufferFlushDelay)
			{
				FlushScoreBuffer();
			}
		}
		
		private void FlushScoreBuffer()
		{
			// The multiplier is baked in before the buffer is cleared and before it is reset. For
			// example, base 100 plus buffer 20 at x3 flushes to 160.
			SetScore(CalculateScore(), false);
			SetScoreBuffer(0);

			if (ResetMultiplierAfterBufferFlush)
				SetMultiplier(1);
		}

		/// <summary>
		/// Sets the 'main' score, discarding the score buffer.
		/// </summary>
		public void SetScore(int score)
		{
			SetScore(score, true);
		}

		public void SetScore(int score, bool useScoreBuffer)
		{
			if (useScoreBuffer)
			{
				// The difference is measured against the total including the buffer, and the
				// difference goes into the buffer.
				var scoreDiff = score - Score;
				AddScore(scoreDiff);
			}
			else
			{
				SetScoreBuffer(0);
				scoreWithoutBuffer = score;

				SafeFire(OnScoreChanged, scoreWithoutBuffer);
			}
		}

		private void SetScoreBuffer(int score)
		{
			scoreBuffer = score;
			currentScoreBufferFlushDelayTime = 0f;

			SafeFire(OnScoreBufferChanged, ScoreBuffer);
		}

		public void SetMultiplier(int scoreMultiplier)
		{
			this.scoreMultiplier = scoreMultiplier;

			SafeFire(OnMultiplierChanged, this.scoreMultiplier);
			// Writing the buffer back to itself restarts the flush timer and notifies buffer
			// listeners after a multiplier change.
			SetScoreBuffer(scoreBuffer);
		}

		/// <summary>
		/// Adds the specified amount to the currently pending value in the score buffer.
		/// </summary>
		/// <example>
		/// The following examples yield the same result.
		/// <code>
		/// ScoreTracker.Score += 20;
		/// ScoreTracker.AddScore(20);
		/// </code>
		/// </example>
		public void AddScore(int score)
		{
			// Goes through SetScoreBuffer, so every add restarts the flush countdown.
			ScoreBuffer += score;
		}

		/// <summary>
		/// Fires a Action&lt;int&gt; in a safe manner (i.e. checks for NULL references).
		/// </summary>
		private void SafeFire(Action<int> handler, int val)
		{
			if (handler != null) handler(val);
		}


		public string GetScoreBufferText()
		{
			var text = string.Empty;

			if (ScoreBuffer != 0)
			{
				// The sign is written explicitly and the magnitude is taken with Abs: 20 at x3
				// gives "+20 x3", and -15 gives "-15".
				var sign = ScoreBuffer > 0 ? "+" : "-";
				text += sign + Mathf.Abs(ScoreBuffer);

				if (ScoreMultiplier > 1)
					text += " x" + ScoreMultiplier;
			}

			return text;
		}

		/// <summary>
		/// Calculates the current score.
		/// </summary>
		private int CalculateScore()
		{
			// Example: 100 + 20 * 3 = 160.
			return scoreWithoutBuffer + scoreBuffer * scoreMultiplier;
		}
	}
}
