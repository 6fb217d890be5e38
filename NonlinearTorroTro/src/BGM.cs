namespace Nonlinear.TorroTro {

	/// <summary>
	/// A music file under data/BGM/ and the byte offset in its decoded data where its loop starts.
	/// </summary>
	class BGM {

		readonly string filepath;
		readonly int loopStart;

		public BGM(string filepath, int loopStart) {
			this.filepath = filepath;
			this.loopStart = loopStart;
		}

		public string Filepath {
			get { return this.filepath; }
		}

		public int LoopStart {
			get { return this.loopStart; }
		}
	}
}
