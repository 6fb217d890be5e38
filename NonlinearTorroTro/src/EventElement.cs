namespace Nonlinear.TorroTro {

	/// <summary>
	/// One step of an event script: it waits its frame count after the step before it, then
	/// issues its code. X, Y and ID are the tile that OverwriteTilemap writes.
	/// </summary>
	class EventElement {

		#region fields
		readonly int frames;
		readonly EventCode code;
		readonly int x;
		readonly int y;
		readonly int id;
		#endregion

		public EventElement(int frames, EventCode code, int x = 0, int y = 0, int id = 0) {
			this.frames = frames;
			this.code   = code;
			this.x      = x;
			this.y      = y;
			this.id     = id;
		}

		#region properties
		public int Frames {
			get { return this.frames; }
		}

		public EventCode Code {
			get { return this.code; }
		}

		public int X {
			get { return this.x; }
		}

		public int Y {
			get { return this.y; }
		}

		public int ID {
			get { return this.id; }
		}
		#endregion
	}
}
