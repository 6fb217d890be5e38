/*
 * Runs scripted cutscenes by driving the hero from a list of event patterns instead of from the
 * keyboard. eventFlag picks the active pattern, and each frame OperateJocko issues every due
 * element through ProcessEventCode. ProcessEventCode latches virtual left/right, dash and jump
 * inputs or performs one-shot actions such as emotes, tile changes and fades. The latched inputs
 * are then applied like held keys. When a pattern ends, or eventFlag runs past the list, control
 * returns to StageScene's keyboard handling.
 */
using System.Collections.Generic;

namespace Nonlinear.TorroTro {

	/*===================================================

		FIELDS

	===================================================*/
	class EventScene : StageScene {
		#region fields

		/// <summary>
		/// While this is true, keyboard input is ignored and the virtual inputs move the hero;
		/// OperateJocko clears it when a pattern ends.
		/// </summary>
		protected bool isInEvent;
		protected List<EventPattern> eventPatternList = new List<EventPattern>();
		/// <summary>
		/// Index into eventPatternList; it only advances when a pattern finishes, so patterns play
		/// one at a time and in list order.
		/// </summary>
		protected int  eventFlag;   // 実行するイベントパターンの番号

		// イベント中にキーボードの代わりにジョッコを動かす仮想入力
		VirtualInputLR   virtualInputLR   = VirtualInputLR.Null;
		/// <summary>
		/// These values persist between frames until a later event code changes them or ResetEvents
		/// clears them.
		/// </summary>
		VirtualInputDash virtualInputDash = VirtualInputDash.Off;
		VirtualInputJump virtualInputJump = VirtualInputJump.Off;
		#endregion

		/*=============================================================

			CONSTRUCTOR

		=============================================================*/
		public EventScene(
			int stageID,
			string stageName,
			Background background,
			BGM defaultBGM)
			: base(stageID, stageName, background, defaultBGM)
		{
		}

		#region methods
		/*=============================================================

			METHODS

			>>> PART 1: RUNNING EVENTS

		=============================================================*/
		/*-----------------------------------------------------------
			イベント中は仮想入力でジョッコを動かす
		-----------------------------------------------------------*/
		protected override void OperateJocko() {
			// Past the last pattern there is nothing to play, so the keyboard takes over even if
			// isInEvent was set.
			if (isInEvent && eventFlag >= eventPatternList.Count) {
				isInEvent = false;
			}
			if (!isInEvent) {
				base.OperateJocko();
				return;
			}

			// Every element whose wait is over is issued this frame, so elements of 0 frames
			// are issued together with the one before them.
			EventPattern pattern = eventPatternList[eventFlag];
			// Example: elements waiting 10, 0 and 0 frames are all issued on the tenth frame, in
			// list order.
			while (pattern.IsDue) {
				ProcessEventCode();
				pattern.MoveNext();
			}
			if (pattern.IsOver) {
				// The pattern has ended: the keyboard takes over from the next frame and the
				// following pattern waits for its turn.
				isInEvent = false;
				eventFlag++;
			} else {
				pattern.Increment();
			}

			// The virtual inputs are applied every frame, as held keys would be.
			if (virtualInputDash == VirtualInputDash.On) {
				// UnDash is called every frame that the virtual dash is off, so a dash never
				// outlives its Undash code.
				jocko.Dash();
			} else {
				jocko.UnDash();
			}
			switch (virtualInputLR) {
				case VirtualInputLR.Left:
					jocko.MoveLeft();
					break;
				case VirtualInputLR.Right:
					jocko.MoveRight();
					break;
				case VirtualInputLR.Back:
					jocko.GoBack();
					break;
				default:
					jocko.Stop();
					break;
			}
			// While the virtual jump stays on, Jump is called every frame, matching a held jump
			// key in StageScene.OperateJocko.
			if (virtualInputJump == VirtualInputJump.On) {
				jocko.Jump();
			}
		}

		/*-----------------------------------------------------------
			イベントコードを読む
		-----------------------------------------------------------*/
		protected virtual void ProcessEventCode() {
			// CurrentEvent reads the pattern's current element, so this must run before
			// pattern.MoveNext; codes not listed here are ignored.
			switch (CurrentEvent.Code) {
				case EventCode.MoveLeft:
					virtualInputLR = VirtualInputLR.Left;
					break;
				case EventCode.MoveRight:
					virtualInputLR = VirtualInputLR.Right;
					break;
				case EventCode.GoBack:
					virtualInputLR = VirtualInputLR.Back;
					break;
				case EventCode.Stop:
					virtualInputLR = VirtualInputLR.Null;
					break;
				case EventCode.Dash:
					virtualInputDash = VirtualInputDash.On;
					break;
				case EventCode.Undash:
					virtualInputDash = VirtualInputDash.Off;
					break;
				case EventCode.Jump:
					virtualInputJump = VirtualInputJump.On;
					break;
				case EventCode.Unjump:
					virtualInputJump = VirtualInputJump.Off;
					break;
				case EventCode.EmoteX:
					jocko.Emote(Emotion.Exclamation);
					break;
				case EventCode.EmoteQ:
					jocko.Emote(Emotion.Question);
					break;
				case EventCode.EmoteH:
					jocko.Emote(Emotion.Happy);
					break;
				case EventCode.OverwriteTilemap:
					// Replaces one tile of the live tilemap at the element's X and Y with its ID.
					tilemap.Overwrite(CurrentEvent.X, CurrentEvent.Y, CurrentEvent.ID);
					break;
				case EventCode.FadeIn:
					isFadingIn  = true;
					isFadingOut = false;
					// A fade-in starts fully dark and UpdateFade counts fadeCount down to 0.
					fadeCount   = Base.MAXFADECOUNT;
					break;
				case EventCode.FadeOut:
					isFadingOut = true;
					isFadingIn  = false;
					// A fade-out starts clear and UpdateFade counts fadeCount up to
					// Base.MAXFADECOUNT.
					fadeCount   = 0;
					break;
			}
		}

		/*-----------------------------------------------------------
			イベントを最初から
		-----------------------------------------------------------*/
		protected void ResetEvents(int eventFlag) {
			// Every pattern is reset, including ones before the new eventFlag, and isInEvent is
			// left unchanged.
			this.eventFlag = eventFlag;
			foreach (EventPattern pattern in eventPatternList) {
				pattern.Reset();
			}
			// Cleared so that a replay does not start with directions, dash or jump still held
			// from the last run.
			virtualInputLR   = VirtualInputLR.Null;
			virtualInputDash = VirtualInputDash.Off;
			virtualInputJump = VirtualInputJump.Off;
		}
		#endregion

		#region properties
		protected EventElement CurrentEvent {
			// Throws if eventFlag is past the end of the list; OperateJocko reaches its call only
			// after that bound check.
			get { return eventPatternList[eventFlag].CurrentElement; }
		}
		#endregion
	}
}
