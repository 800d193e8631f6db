namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// ユーザー定義照合順序のインターフェース (ORDER BY x COLLATE hogeman)
	/// </summary>
	public interface ICollationFunction
	{
		/// <summary>2つのキーを比較する</summary>
		/// <returns>key1が小さければ負、等しければ0、大きければ正</returns>
		int Compare(string key1,string key2);
	}
}
