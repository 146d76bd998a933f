/// <summary>
/// applet用関数を扱うクラス
/// </summary>
public class AppletAdapter : SingletonBase<AppletAdapter> {
}
