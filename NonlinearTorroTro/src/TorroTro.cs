/*
 * Declares the enums used across the game for states, types, events and virtual input, plus
 * ActionMethod, a delegate taking up to four float arguments that each default to 0.
 */
namespace Nonlinear.TorroTro {
	enum AI {
		Wait, Skip, Bound, Ignore
	}
	delegate void ActionMethod(float p0 = 0, float p1 = 0, float p2 = 0, float p3 = 0);
	enum Background {
		Cave1, Cave2, Forest, Sky
	}
	enum CursorIndex {
		Start, Continue, Config, Exit
	}
	enum Direction {
		Left, Right
	}
	enum Emotion {
		Null, Happy, Exclamation, Question
	}
	/// <summary>
	/// Boss uses Idle, Hurt, Dying and Pattern1 to Pattern5, and it enters Pattern2 to Pattern5
	/// through their "a" intro states.
	/// </summary>
	enum EnemyState {
		Idle, Active, Hurt, Dying, Disappearing,
		Pattern1, Pattern2a, Pattern2, Pattern3a, Pattern3, Pattern4a, Pattern4, Pattern5a, Pattern5, Pattern6, Pattern7
	}
	enum EnemyType {
		Bat, Bear, Fire, Ghost, Plant, BigPlant,
		RedBat, RedBear, RedFire, RedGhost, RedBigPlant, Boss
	}
	enum EventCode { 
		MoveLeft, MoveRight, GoBack, Stop, Dash, Undash, Jump, Unjump,
		EmoteX, EmoteQ, EmoteH, BeginBossBattle, BeginEnding, OverwriteTilemap, FadeIn, FadeOut
	}
	enum ItemType { 
		Herb, Potion, Flask
	}
	enum JockoState {
		Idle, Walking, Dashing, Jumping, Landing, Attacking, Hurt, Dying
	}
	enum ShotState {
		FlyingStraight, Dropping, FlyingParabolic, Breaking
	}
	enum ShotType {
		Flask, Apple, GreenApple, Rock
	}
	enum VirtualInputDash {
		On, Off
	}
	enum VirtualInputJump {
		On, Off
	}
	enum VirtualInputLR {
		Left, Right, Back, Null
	}
}
