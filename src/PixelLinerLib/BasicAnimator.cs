using UnityEngine;

namespace PixelLiner.PixelLinerLib
{
	/// <summary>
	/// Plays maisu frames, each lasting getAf(i) ticks of 1/60 s, and goes back to loop_to after
	/// the last one. A subclass holds the frames and their durations.
	/// </summary>
	public abstract class BasicAnimator : MonoBehaviour
	{
		public string firstAnimName = "";

		/** フレーム数 */
		public int maisu = 0;
		/** 最後のフレームの後に戻るフレーム */
		public int loop_to = 0;
		/** 現在のフレーム */
		public int cframe_ = 0;
		public int loop_count = 0;
		/** 直前の updateAnimator でループしたか */
		public bool cframe_is_looped = false;

		/** フレーム 0 の頭からの経過 tick (60fps) */
		private float t60 = 0;
		private bool changed = false;

		protected abstract int getAf (int i);
		protected abstract int getEndAf (int i);
		protected abstract void setAf (int i, int _f);
		protected abstract void setEndAf (int i, int _f);

		/// <summary>
		/// Sets each frame's end tick, counted from the start of frame 0, from the durations.
		/// </summary>
		public void calculateFrameSpeed ()
		{
			int end = 0;
			for (int i = 0; i < maisu; i++) {
				end += getAf (i);
				setEndAf (i, end);
			}
		}

		public void animReset (int frame)
		{
			cframe_ = frame;
			t60 = getEndAf (frame - 1);
			loop_count = 0;
			cframe_is_looped = false;
		}

		/// <summary>
		/// Moves time on and steps past each frame whose end tick is reached; past the last frame
		/// it goes back to loop_to and counts a loop.
		/// </summary>
		public void updateAnimator (float seconds)
		{
			changed = false;
			cframe_is_looped = false;
			if (maisu <= 0)
				return;
			t60 += seconds * 60f;
			while (t60 >= getEndAf (cframe_)) {
				changed = true;
				if (++cframe_ < maisu)
					continue;
				float span = getEndAf (maisu - 1) - getEndAf (loop_to - 1);
				cframe_ = loop_to;
				loop_count++;
				cframe_is_looped = true;
				// A loop of no length would never end this step.
				if (span <= 0)
					break;
				t60 -= span;
			}
		}

		public bool isChanged ()
		{
			return changed;
		}

		public int get_loop_count ()
		{
			return loop_count;
		}

		protected virtual void Update ()
		{
			updateAnimator (Time.deltaTime);
		}
	}
}
