/*
 * On-screen entry dialog for a short string such as a room number. Buttons call inputText,
 * deleteText, clear, setText and the cursor moves, and each edit updates the Text and repositions
 * the caret image. A coroutine blinks the caret while the dialog is open. A static detectError
 * flag, set from outside, makes Update show an error dialog once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// ソフトウェアキーボード画面
public class SoftwareKeyboardDialog : Dialog {

  [SerializeField]
  private Text _roomNumberText;

  [SerializeField]
  private Image _caret;

  private int _inputIndex;
  public string inputString { get { return _currentString; } }

  /// <summary>
  /// Static, so a limit set through setTextMaxDigit is shared by every instance and outlasts the
  /// dialog.
  /// </summary>
  private static uint _textMaxDigit = 4;
  private string _currentString = string.Empty;

  [SerializeField]
  private ErrorDialog _errorDialog;

  // スマホ以外はEditBoxないのでボタンを代用する
  [SerializeField]
  private Button _passwordField;        // ルームNoを入力するテキストボックスを模擬するボタン。（実際に機能はしない）

  // ルーム存在エラーの時に立てるフラグ（相手側のエラーを防ぐにはこの方法しかなかった）
  public static bool detectError {get; set;}

  public override void open(int initIdx = 0) {
    base.open(0);
    // Started by name so close can stop it with the same name.
    StartCoroutine("caretBlink");
  }

  public override void close() {
    StopCoroutine("caretBlink");
    base.close();
  }

  public void setTextMaxDigit(uint textMaxDigit) {
    _textMaxDigit = textMaxDigit;
  }

  // 全消し
  public void clear() {
    _currentString = string.Empty;
    _inputIndex = 0;
    _roomNumberText.text = _currentString;
    setCaretPosition();
  }

  // 文字入力
  public void inputText(string letter) {
    // Input stops once the length reaches _textMaxDigit. The letter is inserted at the cursor, not
    // appended.
    if (_roomNumberText == null || _currentString.Length >= _textMaxDigit) return;

    _currentString = _currentString.Insert(_inputIndex, letter);
    _roomNumberText.text = _currentString;

    ++_inputIndex;
    setCaretPosition();
  }

  // 文字を一つ消す
  public void deleteText() {
    // Removes the character left of the cursor. At position 0 nothing happens.
    int index = _inputIndex - 1;
    if (_roomNumberText == null || index < 0) return;

    _currentString = _currentString.Remove(index, 1);
    _roomNumberText.text = _currentString;

    --_inputIndex;
    setCaretPosition();
  }

  // 文字列をセットする
  public void setText(string s) {
    _currentString = s;
    // Places the cursor at the end. The maximum-digit limit is not applied here.
    _inputIndex = s.Length;
    _roomNumberText.text = _currentString;
    setCaretPosition();
  }

  // カーソル位置を進める
  public void moveinputIndexNext() {
    // The cursor can sit anywhere from 0 to the string length inclusive.
    if (_inputIndex >= _currentString.Length) return;

    ++_inputIndex;
    setCaretPosition();
  }

  // カーソル位置を戻す
  public void moveinputIndexPrev() {
    if (_inputIndex <= 0) return;

    --_inputIndex;
    setCaretPosition();
  }

  // カーソルキーボードの表示
  public void showSystemVirtualKeyboard() {
  }

  private void setCaretPosition() {
    if (_currentString == null || _caret == null || _roomNumberText == null) return;
    
    // カーソルの座標用の"床"を計算
    int max_charNum = _currentString.Length;
    Vector2 caretPosition = _caret.rectTransform.anchoredPosition;

    // まだ1文字も入力されていなかったらX座標をゼロにする
    if (max_charNum == 0) {
      caretPosition.x = 0.0f;
      _caret.rectTransform.anchoredPosition = caretPosition;
      return;
    }

    // 文字列全体の長さを取得
    float maxLength = _roomNumberText.preferredWidth;

    // 文字入力初期はテキストボックス左端から、文字が入力されるほど端まで移動。
    float leftDist = maxLength * (_inputIndex / (float)max_charNum);

    // 左端を基準にしているので、origin表示の中央に合わせるためにleftDistの位置を調整。
    caretPosition.x = -maxLength / 2.0f + leftDist;

    _caret.rectTransform.anchoredPosition = caretPosition;
  }

  private IEnumerator caretBlink() {
    if (_caret == null) yield break;

    while (true) {
      // Toggles visibility, giving a blink with a 1-second period.
      _caret.enabled = !_caret.enabled;
      yield return new WaitForSeconds(0.5f);
    }
  }

  private void Awake() {
    // スマホ以外を想定しているので対象のコンポーネントを非表示にする
    if (_passwordField != null) _passwordField.enabled = false;
  }
  protected void showErrorDialog(NotificationDialog.OnClose onClose = null) {
    if(_errorDialog == null) return;
    _errorDialog.onClose = onClose;
    // The error text comes from the locale manager by key.
    _errorDialog.open(UIUtility.getLocaleString(1277, SingletonBase<LocaleManager>.getInstance()));
  }

  void Update()
  {
    if(detectError){
      // The flag is cleared before showing, so each raise opens the dialog once.
      detectError = false;
      showErrorDialog();
    }
  }
}
