namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// SQLiteの結果コード。ネイティブのコードをそのままキャストするため、値はSQLiteと同じ。
	/// </summary>
	public enum ResultEnum
	{
		/// <summary>成功</summary>
		OK = 0,
		/// <summary>SQLエラーまたはデータベースがない</summary>
		ERROR = 1,
		/// <summary>見つからない</summary>
		NOTFOUND = 12,
		/// <summary>次の行がある(step)</summary>
		ROW = 100,
		/// <summary>実行を終えた(step)</summary>
		DONE = 101
	}
}
