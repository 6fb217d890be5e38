/*
 * Holds the single player character, created once as a static instance. Each frame the caller
 * issues commands such as MoveRight, Jump, Attack or Shoot, then Update runs the tile physics, and
 * IncrementLoop advances the animation and the counters. The counters damageCount, attackCount and
 * inoperativeCount gate the commands. currentState selects the animation, and the animation picks
 * the hit bitmap and so the hit box. Velocity changes from commands, friction and gravity are
 * applied to the position against the Tilemap, with the vertical pass before the horizontal one.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Nonlinear.TorroTro {
	class Jocko : Collidable {

		/*----------------------------------------------------------
			FIELDS
		----------------------------------------------------------*/
		const int PAINLESS_FRAME = 150;
		/// <summary>
		/// Frames after a hit during which commands that move, jump, attack or shoot are ignored.
		/// </summary>
		const int INOPERATIVE_FRAME = 30;
		const int ATTACK_PREPARATION_FRAME = 6;
		const int ATTACK_ACTION_FRAME = 18;

		const int ATTACK_HITLEFT = 10;
		const int ATTACK_HITTOP = 24;
		const int ATTACK_HITRIGHT = 36;
		const int ATTACK_HITBOTTOM = 60;
		/// <summary>
		/// Extra x shift of the attack area when facing right.
		/// </summary>
		const int ATTACK_DOFFSET = 26;

		const int EMOTION_FRAME = 30;

		/// <summary>
		/// Created when the class is first used, so its constructor and field initializers read
		/// Base hit bitmaps and initial values at that point.
		/// </summary>
		private static Jocko instance = new Jocko();

		private int maxHitPoint   = 10;
		private int hitPoint      = Base.JOCKO_INITIALHITPOINT;
		private int maxFlaskPoint = 20;
		private int flaskPoint    = Base.JOCKO_INITIALFLASKPOINT;	
		
		private bool isDashing;	// ダッシュ中ならtrue、
															// 歩行速度ならfalse
		private bool isLanding;	// 着地しているあいだは
															// 常にtrue
		private int  jumpLoop;  // 現在のループ数
		/// <summary>
		/// Number of frames the current jump has pushed upward. Landing puts it back to 0.
		/// </summary>
		private int  jumpCount; // ジャンプループ内の動作回数
		private int  damageCount;		// 被ダメージカウント
		private int  attackCount;		// 攻撃カウント
		private int  inoperativeCount; // 被ダメージによる行動不能カウント
		private int  emotionCount;     // 感情表現カウント

		private JockoState currentState;

		Dictionary<JockoState, AnimationPattern> animationPatternDictionary
			= new Dictionary<JockoState, AnimationPattern>();
		string emoticon = "";
		readonly Font emoticonFont = new Font("", 18);

		/*----------------------------------------------------------
			CONSTRUCTORS
		----------------------------------------------------------*/
		private Jocko() : base() {
			this.animationPatternDictionary[JockoState.Idle]
				= new AnimationPattern(0);

			this.animationPatternDictionary[JockoState.Walking] 
				= new AnimationPattern(new int[,] {
					{0, 8},
					{1, 8},
					{2, 8},
					{1, 8}
			});

			this.animationPatternDictionary[JockoState.Dashing]
				= new AnimationPattern(new int[,] {
					{0, 6},
					{1, 6},
					{2, 6},
					{1, 6}
			});

			this.animationPatternDictionary[JockoState.Jumping]
				= new AnimationPattern(3);

			this.animationPatternDictionary[JockoState.Landing]
				= new AnimationPattern(4);

			this.animationPatternDictionary[JockoState.Attacking]
				= new AnimationPattern(new int[, ] {
					{5, ATTACK_PREPARATION_FRAME},
					{7, ATTACK_ACTION_FRAME}
			});

			this.animationPatternDictionary[JockoState.Hurt]
				= new AnimationPattern(0);

			this.animationPatternDictionary[JockoState.Dying]
				= new AnimationPattern(0);

			// Two hit bitmaps exist per animation frame: the index is the bitmap index times 2
			// plus the direction value.
			this.currentHitBitmap = Base.JockoHitBitmaps[
				this.animationPatternDictionary[
					this.currentState].GetBitmapIndex()
				* 2
				+ (int)this.direction
			];
		}
		/*----------------------------------------------------------
			METHODS (1) - UPDATING
		----------------------------------------------------------*/
		public void Update(Tilemap tilemap) {
			// The hit bitmap and the wall clamp come first, so the movement passes below use this
			// frame's box.
			SetHitBitmap(tilemap);

			OperateDragForce();
			CalculateYVelocity(tilemap);
			CalculateXVelocity(tilemap);
			// Rounds the state after both moves and before the hit box is rebuilt from the new
			// position.
			CorrectErrors();

			UpdateHitBox();
		}
		
		// 当たり判定画像を設定し、壁に接した時の速度処理を行う
		public void SetHitBitmap(Tilemap tilemap) {
			this.currentHitBitmap = Base.JockoHitBitmaps[
				this.animationPatternDictionary[
					this.currentState].GetBitmapIndex()
				* 2
				+ (int)this.direction
			];
			this.UpdateHitBox();
			
			// A wall in the tile column of the right hit edge, at the top row, the row below it or
			// the feet row, stops any rightward speed. The block after it does the same for
			// leftward speed at the left edge.
			if (
				tilemap.IsWall(Rbx, By)
				|| tilemap.IsWall(Rbx, By + 1)
				|| tilemap.IsWall(Rbx, Fby)
			) {
				this.vx = Math.Min(0, this.vx);
			}
			if (
				tilemap.IsWall(Bx, By)
				|| tilemap.IsWall(Bx, By + 1)
				|| tilemap.IsWall(Bx, Fby)
			) {
				this.vx = Math.Max(0, this.vx);
			}
		}
		
		// 重力や摩擦力を作用させる
		private void OperateDragForce() {
			// isLanding still holds the last frame's result, because CalculateYVelocity runs after
			// this. On the ground, friction takes 0.15 off the speed and snaps it to 0 when
			// smaller: 1.2 becomes 1.05, and 0.1 becomes 0.
			if (isLanding) {
				vx -= Math.Abs(vx) < 0.15f 
					? vx : Math.Sign(vx) * 0.15f;
			}
			// Gravity adds 0.3 every frame, on the ground or not. The clamp in CalculateYVelocity
			// caps the result.
			vy += 0.3f;
		}

		// 水平方向の移動速度を設定する
		private void CalculateXVelocity(Tilemap tilemap) {
			if (vx > 0) /*--------------右-------------*/ {
				if (tilemap.IsWall(Rbx + 1, By)
					|| tilemap.IsWall(Rbx + 1, By + 1)
					|| tilemap.IsWall(Rbx + 1, Fby)
				) {
					// The gap is the distance from the hitbox's right edge to the wall tile's left
					// pixel, so x never crosses into the wall.
					int moveSpace 
						= (Rbx + 1) * Base.TileWidth - OffsettedX
						- currentHitBitmap.LocalHitRight - 1;
					// Moves by whichever is smaller, the free gap or vx. Speed is cleared only
					// once the gap is 0, that is when already against the wall.
					x += moveSpace < vx ? moveSpace : vx;
					if (moveSpace == 0) {
						vx = 0;
					}
				} else {
					x += vx;
				}
			} else if (vx < 0) /*------------------左------------------*/{
				if (tilemap.IsWall(Bx - 1, By)
					|| tilemap.IsWall(Bx - 1, By + 1)
					|| tilemap.IsWall(Bx - 1, Fby)
				) {
					// The gap to a wall on the left is zero or negative. The larger of it and vx
					// is the shorter move.
					int moveSpace 
						= Bx * Base.TileWidth - OffsettedX
						- currentHitBitmap.LocalHitLeft;
					x += moveSpace > vx ? moveSpace : vx;
					if (moveSpace == 0) {
						vx = 0;
					}
				} else {
					x += vx;
				}
			}
			// Dashing lasts only until this point of the frame, so Dash must be called again
			// before the move commands each frame to keep dashing.
			this.isDashing = false;
		}

		// 垂直方向の移動速度を設定する
		private void CalculateYVelocity(Tilemap tilemap) {
			// isLanding is true only on frames where the feet rest exactly on a floor.
			this.isLanding = false;
			if (vy > 0) /*----------------下--------------*/ {
				if (tilemap.IsWall(Bx, Fby + 1)
					|| tilemap.IsWall(Rbx, Fby + 1)
				) {
					// The pose switches to Landing as soon as a floor lies below during a fall,
					// before contact.
					if (currentState == JockoState.Jumping) {
						currentState = JockoState.Landing;
					}

					int moveSpace 
						= (Fby + 1) * Base.TileHeight - Y - Height; 
					y += moveSpace < vy ? moveSpace : vy;
					if (moveSpace == 0) {
						vy = 0;
						isLanding = true;
						this.jumpCount = 0;
					}
				} else {
					y += vy;
				}
			} else if (vy < 0) /*----------------上--------------*/ {
				if (tilemap.IsWall(Bx, By - 1)
					|| tilemap.IsWall(Rbx, By - 1)
				) {
					int moveSpace 
						= By * Base.TileHeight - hitTop;
					y += moveSpace > vy ? moveSpace : vy;
					if (moveSpace == 0) {
						// On touching a ceiling the upward speed turns into half as much downward
						// speed: -4.8 becomes 2.4.
						vy = -vy / 2;
					}
				} else {
					y += vy;
				}
			}

			// Caps vertical speed at 9 pixels per frame either way.
			if (vy < -9) vy = -9;
			if (vy > 9)  vy = 9;
		}

		private void CorrectErrors() {
			// Rounding to 4 decimals after each frame removes the small float residue left by the
			// repeated 0.3 and 0.15 steps.
			this.x  = (float)Math.Round(this.x, 4);
			this.y  = (float)Math.Round(this.y, 4);
			this.vx = (float)Math.Round(this.vx, 4);
			this.vy = (float)Math.Round(this.vy, 4);
		}
		/*----------------------------------------------------------
			METHODS (2) - INTERACTING WITH EXTERNALS
		----------------------------------------------------------*/
		public void GetHurt(int damage, Direction dir) {
			// During the post-hit invincibility every further hit is ignored.
			if (this.damageCount > 0) {  // 被弾カウント中なら
				return;
			}

			if (this.attackCount > 0) { // 攻撃カウント中なら
				// An interrupted attack also rewinds its animation, so the next attack starts at
				// the preparation frame.
				this.attackCount = 0;
				this.animationPatternDictionary[JockoState.Attacking]
					.ResetCount();
			}

			Base.PostMessage(
				Base.WindowHandle,
				Base.UM_PLAYSEDAMAGE,
				IntPtr.Zero,
				IntPtr.Zero
			);

			// HP stops at 0, and 0 is Dying, even when the damage overshoots.
			this.hitPoint = Math.Max(this.hitPoint - damage, 0);
			// Knockback goes toward dir, with a small upward hop.
			this.vx = dir == Direction.Right ? 2 : -2;
			this.vy = -3;
			// Both branches set the same counters and differ only in whether the state becomes
			// Dying or Hurt.
			if (this.hitPoint == 0) {
				this.currentState = JockoState.Dying;
				this.inoperativeCount = INOPERATIVE_FRAME;
				this.damageCount = PAINLESS_FRAME;
			} else {
				this.currentState = JockoState.Hurt;
				this.inoperativeCount = INOPERATIVE_FRAME;
				this.damageCount = PAINLESS_FRAME;
			}
		}

		public void Revive() {
			this.hitPoint    = Base.JOCKO_INITIALHITPOINT;
			this.flaskPoint  = Base.JOCKO_INITIALFLASKPOINT;

			this.isDashing = false;	
			this.isLanding = false;	
			this.jumpLoop  = 0;	
			this.jumpCount = 0;	
			// Starts a short damage countdown, which Draw turns into blinking.
			this.damageCount     = Base.FPSFlag;	
			this.attackCount     = 0;	
			this.inoperativeCount= 0;
			this.direction   = Direction.Right;
			this.currentState= JockoState.Idle;
			this.animationPatternDictionary[JockoState.Attacking].ResetCount();

			this.vx = 0;
			this.vy = 0;
		}

		public void Emote(Emotion emotion) {
			this.emotionCount = EMOTION_FRAME;
			switch (emotion) {
				case Emotion.Happy: {
					this.emoticon = "♪";
					break;
				}
				case Emotion.Exclamation: {
					this.emoticon = "！";
					break;
				}
				case Emotion.Question: {
					this.emoticon = "？";
					break;
				}
			}
		}
		/*----------------------------------------------------------
			METHODS (3) - OPERATING COMMANDS
		----------------------------------------------------------*/
		public void Stop() {
			// Stop only changes the pose on the ground. The speed itself is left to friction.
			if (inoperativeCount > 0 || attackCount > 0) {
				return;
			}

			if (isLanding) {
				this.currentState = JockoState.Idle;
			}
		}

		public void MoveRight() {
			if (inoperativeCount > 0) {
				return;
			}

			if (attackCount > 0) {
				// During an attack the speed still changes, but direction and pose stay as they
				// are.
				float targetVelocity = isDashing ? 2.4f : 1.2f;
				vx += Math.Min(0.3f, targetVelocity - vx);
				return;
			}

			direction = Direction.Right;
			float targetXVelocity = isDashing ? 2.4f : 1.2f;
			// Speed goes up by at most 0.3 per call toward 1.2, or 2.4 when dashing: 0 reaches 1.2
			// after four calls. Above the target, the difference is negative and the speed drops
			// straight to it, so 2.4 falls to 1.2 once dashing stops.
			vx += Math.Min(0.3f, targetXVelocity - vx);
			if (isLanding) {
				if (isDashing) {
					currentState = JockoState.Dashing;
					Base.PostMessage(
						Base.WindowHandle,
						Base.UM_PLAYSEDASH,
						IntPtr.Zero,
						IntPtr.Zero
					);
				} else {
					currentState = JockoState.Walking;
				}
			}
		}

		public void MoveLeft() {
			if (inoperativeCount > 0) {
				return;
			}

			if (attackCount > 0) {
				float targetVelocity = isDashing ? -2.4f : -1.2f;
				vx += Math.Max(-0.3f, targetVelocity - vx);
				return;
			}
			
			direction = Direction.Left;
			float targetXVelocity = isDashing ? -2.4f : -1.2f;
			// Mirror of MoveRight: at most 0.3 per call toward -1.2 or -2.4, and an overshoot
			// snaps back to the target.
			vx += Math.Max(-0.3f, targetXVelocity - vx);
			if (isLanding) {
				if (isDashing) {
					currentState = JockoState.Dashing;
					Base.PostMessage(
						Base.WindowHandle,
						Base.UM_PLAYSEDASH,
						IntPtr.Zero,
						IntPtr.Zero
					);
				} else {
					currentState = JockoState.Walking;
				}
			}
		}

		public void GoBack() {
			if (inoperativeCount > 0) {
				return;
			}
			// Moves away from the facing direction without turning, so Jocko backs up while still
			// facing forward.
			if (direction == Direction.Right) {
				float targetXVelocity = isDashing ? -2.4f : -1.2f;
				vx += Math.Max(-0.3f, targetXVelocity - vx);
				if (isLanding && attackCount == 0) {
					if (isDashing) {
						currentState = JockoState.Dashing;
						Base.PostMessage(
							Base.WindowHandle,
							Base.UM_PLAYSEDASH,
							IntPtr.Zero,
							IntPtr.Zero
						);
					} else {
						currentState = JockoState.Walking;
					}
				}
			} else {
				float targetXVelocity = isDashing ? 2.4f : 1.2f;
				vx += Math.Min(0.3f, targetXVelocity - vx);
				if (isLanding && attackCount == 0) {
					if (isDashing) {
						currentState = JockoState.Dashing;
						Base.PostMessage(
							Base.WindowHandle,
							Base.UM_PLAYSEDASH,
							IntPtr.Zero,
							IntPtr.Zero
						);
					} else {
						currentState = JockoState.Walking;
					}
				}
			}
		}

		public void Jump() {
			if (inoperativeCount > 0 || attackCount > 0) {
				return;
			}
			// A jump starts from the ground, or continues only while Base.Loop has advanced by
			// exactly jumpCount since takeoff. Takeoff at loop 100 gives jumpLoop 100 and
			// jumpCount 1. A call at loop 101 matches 100 + 1 and keeps pushing. A skipped loop
			// breaks the match and ends the boost.
			if (isLanding || (
				jumpCount > 0 && jumpLoop + jumpCount == Base.Loop
			)) {
				// Holding the jump gives at most 15 frames of -4.8 speed, so the jump height
				// depends on how long it is held.
				if (jumpCount < 15) {
					currentState = JockoState.Jumping;
					vy = -4.8f; 
					jumpCount++;
					// Only the takeoff plays the sound and records the starting loop.
					if (isLanding) {
						Base.PostMessage(
							Base.WindowHandle,
							Base.UM_PLAYSEJUMP,
							IntPtr.Zero,
							IntPtr.Zero
						);
						jumpLoop = Base.Loop;
					}
				}
			}
		}

		public void Attack() {
			if (inoperativeCount > 0 || attackCount > 0) {
				return;
			}
			currentState = JockoState.Attacking;
			// As long as the two animation elements, so the attack ends just as the pattern wraps
			// to its first element.
			attackCount = ATTACK_PREPARATION_FRAME + ATTACK_ACTION_FRAME;
		}

		// 攻撃が敵に当たるかをチェックする
		public bool HitEnemy(Enemy enemy) {
			// Only the action step of the attack animation, bitmap 7, can hit. The 6 preparation
			// frames never do.
			if (animationPatternDictionary[
				JockoState.Attacking
			].GetBitmapIndex() == 7) {
				// Facing left the area spans OffsettedX+10 to +36. Facing right it is shifted by
				// 26 to +36 to +62. It always spans Y+24 to Y+60.
				if (direction == Direction.Left) {
					return enemy.CollideWith(
						OffsettedX + ATTACK_HITLEFT,
						Y + ATTACK_HITTOP,
						OffsettedX + ATTACK_HITRIGHT,
						Y + ATTACK_HITBOTTOM
					);
				} else {
					return enemy.CollideWith(
						OffsettedX + ATTACK_HITLEFT + ATTACK_DOFFSET,
						Y + ATTACK_HITTOP,
						OffsettedX + ATTACK_HITRIGHT + ATTACK_DOFFSET,
						Y + ATTACK_HITBOTTOM
					);
				}
			}
			return false;
		}

		// 攻撃でブロックを崩せるかをチェックする
		public bool BreakBlock(Tilemap tilemap) {
			if (animationPatternDictionary[
				JockoState.Attacking
			].GetBitmapIndex() == 7) {
				if (direction == Direction.Left) {
					// The same attack area, turned into tile indices by integer division, so the
					// Tilemap checks the tiles it covers.
					return tilemap.CheckAttack(
						(OffsettedX + ATTACK_HITLEFT) / Base.TileWidth,
						(Y + ATTACK_HITTOP) / Base.TileHeight,
						(OffsettedX + ATTACK_HITRIGHT) / Base.TileWidth,
						(Y + ATTACK_HITBOTTOM) / Base.TileHeight
					);
				} else {
					return tilemap.CheckAttack(
						(OffsettedX + ATTACK_HITLEFT + ATTACK_DOFFSET) 
							/ Base.TileWidth,
						(Y + ATTACK_HITTOP) / Base.TileHeight,
						(OffsettedX + ATTACK_HITRIGHT + ATTACK_DOFFSET) 
							/ Base.TileWidth,
						(Y + ATTACK_HITBOTTOM) / Base.TileHeight
					);
				}
			}
			return false;
		}

		public void Shoot(
			bool upKeyIsPressed,
			bool downKeyIsPressed
		) {
			if (inoperativeCount > 0 || attackCount > 0) {
				return ;
			}
			// Each shot uses one flask point. With none left, nothing is fired.
			if (FlaskPoint > 0) {
				FlaskPoint--;
				if (upKeyIsPressed) {
					// The active scene must be a StageScene for this cast. Shots spawn 12 pixels
					// ahead of X + JOCKO_DOFFSET on the facing side.
					if (direction == Direction.Left) {
						( (StageScene)Base.SceneManager.ActiveScene ).AllyShots.Add(
							new ParabolicFlask(
								X + Base.JOCKO_DOFFSET - 12,
								Y + 19,
								4,
								-8,
								Direction.Left
							)
						);
					} else if (direction == Direction.Right) {
						( (StageScene)Base.SceneManager.ActiveScene ).AllyShots.Add(
							new ParabolicFlask(
								X + Base.JOCKO_DOFFSET + 12,
								Y + 19,
								4,
								-8,
								Direction.Right
							)
						);
					}
				} else {
					// Without the up key the flask flies straight at Y + 27.
					if (direction == Direction.Left) {
						( (StageScene)Base.SceneManager.ActiveScene ).AllyShots.Add(
							new StraightFlask(
								X + Base.JOCKO_DOFFSET - 12,
								Y + ATTACK_HITTOP + 3,
								Direction.Left
							)
						);
					} else if (direction == Direction.Right) {
						( (StageScene)Base.SceneManager.ActiveScene ).AllyShots.Add(
							new StraightFlask(
								X + Base.JOCKO_DOFFSET + 12,
								Y + ATTACK_HITTOP + 3,
								Direction.Right
							)
						);
					}
				}
			}
		}

		/*----------------------------------------------------------
			METHODS (4) - GRAPHICAL INFLUENCES
		----------------------------------------------------------*/
		public void Draw(Graphics graphics, int dx, int dy) {
			// While damageCount counts down, Jocko is hidden whenever the count modulo 2 × FPSFlag
			// falls in the upper half, so he blinks in runs of FPSFlag frames.
			if (damageCount % (2 * Base.FPSFlag) >= Base.FPSFlag) {
				return;
			}
			graphics.DrawImage(this.currentHitBitmap.Bitmap, 
				OffsettedX + dx - 1, Y + dy);

			// The emoticon is drawn on the side opposite the facing, 24 pixels above the top of
			// the hit box.
			if (emotionCount > 0) {
				if (direction == Direction.Left) {
					graphics.DrawString(
						emoticon,
						emoticonFont,
						System.Drawing.Brushes.White,
						hitRight + dx,
						hitTop   + dy - ATTACK_HITTOP
					);
				} else {
					graphics.DrawString(
						emoticon,
						emoticonFont,
						System.Drawing.Brushes.White,
						hitLeft - 32 + dx,
						hitTop   + dy - ATTACK_HITTOP
					);
				}
			}
		}

		// 各種カウンタを一進める
		public void IncrementLoop() {
			// Only the animation of the current state advances. Patterns of other states keep
			// their position.
			this.animationPatternDictionary[this.currentState].Increment();
			if (damageCount > 0) {
				this.damageCount--;
			}
			if (this.attackCount > 0) {
				this.attackCount--;
				// An attack always ends in Idle, whatever the state was before it.
				if (this.attackCount == 0) {
					this.currentState = JockoState.Idle;
				}
			}
			if (this.inoperativeCount > 0) {
				this.inoperativeCount--;
			}
			if (this.emotionCount > 0) {
				this.emotionCount--;
			}
		}
		/*----------------------------------------------------------
			METHODS (5) - UTILITIES
		----------------------------------------------------------*/
		public void Dash() {
			this.isDashing = true;
		}

		public void UnDash() {
			this.isDashing = false;
		}

		public void Warp(int x, int y) {
			// Converts tile coordinates to pixels, shifting x back by JOCKO_DOFFSET.
			this.x = x * Base.TileWidth - Base.JOCKO_DOFFSET;
			this.y = y * Base.TileHeight;
			UpdateHitBox();
		}
		/*----------------------------------------------------------
			METHODS (6) - PROPERTIES
		----------------------------------------------------------*/
		private int Bx { get { return HitLeft / Base.TileWidth; } }
		private int By { get { return HitTop / Base.TileHeight; } }
		private int Rbx { get { return HitRight / Base.TileWidth; } }
		private int Fby { get {return (Y + Height - 1) / Base.TileHeight; } }

		public int MaxHitPoint {
			get { return this.maxHitPoint; }
		}

		public int HitPoint {
			get { return this.hitPoint; }
			set { this.hitPoint = value; }
		}

		public int MaxFlaskPoint {
			get { return this.maxFlaskPoint; }
		}

		public int FlaskPoint {
			set { this.flaskPoint = value; }
			get { return this.flaskPoint; }
		}

		public JockoState CurrentState { 
			get { return this.currentState; } 
		}
		
		public static Jocko Instance {
			get { return instance; }
		}
	}
}
