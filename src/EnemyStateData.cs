/*
 * Describes one enemy state as data: the process asset run in the state, the transitions leading
 * out of it, the state name and an editor position. Nothing here builds processes; consumers read
 * the process asset and transitions through the getters and create the runtime process themselves.
 */
using UnityEngine;

/*-----<使用例>-----
 * 
 * 以下のことを避ける以外特に制約はありません
 * 例1: 移動先としてあるステートが設定されているなら
 * 　　　そのステートを削除できなくする機能
 * 　　　これによってステートのつながりは保障されない
 * 　　 具体的な処理はこれを利用する人に任せることにします
 * 例2: コピーする機能がない
 * 　　 コピーする機能はEnemyStateManagerに実装する
 **/
/// <summary>
/// Enemyの状態管理するクラスのデータ
/// EnemyStateManagerにより使用される
/// </summary>
public class EnemyStateData : ScriptableObject {

	////////////////////////////////////
	// 内部
	////////////////////////////////////

	[SerializeField]
	AbstractEnemyProcessData _processData;
	/// <summary>
	/// Outgoing transitions; each names its target state by string, so the link is only as valid as
	/// that name.
	/// </summary>
	[SerializeField]
	EnemyTransitionData[] _transitionDatas;
	[SerializeField]
	string _stateName = string.Empty;
	/// <summary>状態の表示位置のエディタでの管理用</summary>
	[SerializeField]
	Vector2 _pos = Vector2.zero;
	/// <summary>
	/// Transitions refer to states by this name.
	/// </summary>
	public string stateName { get { return _stateName; } }
	public AbstractEnemyProcessData processData { get { return _processData; } }
	public EnemyTransitionData[] transitionDatas { get { return _transitionDatas; } }
	Vector2 pos { get { return _pos; } }
}
