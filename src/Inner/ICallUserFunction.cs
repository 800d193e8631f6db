namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// ユーザー定義関数のインターフェース。SQLiteConnection.CreateFunctionに渡す実装は
	/// IScalarCallUserFunctionかIAggregateCallUserFunctionのどちらかを実装する。
	/// </summary>
	public interface ICallUserFunction
	{
	}

	/// <summary>
	/// スカラー関数 (SELECT hogeman('a'))
	/// </summary>
	public interface IScalarCallUserFunction : ICallUserFunction
	{
		/// <summary>関数の呼び出し</summary>
		/// <param name="args">引数(Int64,double,string,byte[],null)</param>
		/// <returns>結果(int,Int64,double,string,byte[]) nullならNULL</returns>
		/// <exception cref="CallUserException">SQLのエラーにする場合</exception>
		object CallFunc(object[] args);
	}

	/// <summary>
	/// 集約関数 (SELECT hogeman(x) FROM ... GROUP BY ...)
	/// </summary>
	public interface IAggregateCallUserFunction : ICallUserFunction
	{
		/// <summary>行ごとのステップ処理 集計中の値は実装側で保持する</summary>
		/// <param name="args">引数(Int64,double,string,byte[],null)</param>
		/// <exception cref="CallUserException">SQLのエラーにする場合</exception>
		void CallStep(object[] args);

		/// <summary>グループごとのファイナライズ処理</summary>
		/// <returns>集計結果(int,Int64,double,string,byte[]) nullならNULL</returns>
		/// <exception cref="CallUserException">SQLのエラーにする場合</exception>
		object CallFinal();
	}
}
