/*
 * Exposes a notification interface for focus, background, quit and performance-state callbacks.
 * Every setter and init discards its argument and returns at once, and getPerformance always
 * reports NORMAL, so no callback registered here is ever invoked by this code.
 */
using UnityEngine;

//アプリ→シンクライアント　変更通知▽
public class MessageReciever
{
    public MessageReciever()
	{
        return;
    }

    static public void init()
	{
        return;
    }

//アプリ→シンクライアント　変更通知▲

//サスペンド通知▽
    public enum MODE
    {
        NOMAL     = 0,//通常
        BACK_GROUND  ,//バックグラウンド
    }

    private delegate void OnFocusStateChanged();
    private delegate void OnNotificationMessage();
	public delegate void OnFocusIn();
	public delegate void OnFocusOut();
    public delegate void OnFocusBG();
    public delegate void OnQuit();

    static public void setMode( MODE mode )
	{
		return;
    }
    static public void setOnFocusInCB( OnFocusIn cb )
	{
        return;
    }

    static public void setOnFocusOutCB( OnFocusOut cb )
	{
        return;
    }

    static public void setOnFocusBGCB( OnFocusBG cb )
	{
        return;
    }

    static public void setOnQuitCB( OnQuit cb )
	{
        return;
    }
//サスペンド通知▲

//電池消費状態通知▽
    private delegate void OnPerformanceChanged();

    public delegate void OnPerformanceTo( PERFORMANCE mode );

 	public enum PERFORMANCE
    {
        NORMAL = 0, //演算余裕あり
        BOOST       //演算余裕なし
    }

	/// <summary>
	/// Fixed result: no state is tracked, so callers always see NORMAL.
	/// </summary>
	static public PERFORMANCE getPerformance()
	{
		return PERFORMANCE.NORMAL;
    }

    static public void setOnPerformanceCB( OnPerformanceTo cb )
	{
        return;
    }
//電池消費状態通知▲

}
