/*
 * Exposes, read-only, the inspector-set parts of one list button so selector controllers can fill
 * and query it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionButton : MonoBehaviour
{
    [SerializeField]
    private RectTransform   _rect = null;
    [SerializeField]
    private TextMarquee     _marquee = null;
    [SerializeField]
    private Button          _button = null;
    /// <summary>
    /// Its itemID is how list controllers tag the button with the data entry it shows.
    /// </summary>
    [SerializeField]
    private ListItemBase    _buttonInfo = null;
    [SerializeField]
    private LocaleString    _locale = null;
    [SerializeField]
    private Text        _text = null;

    public RectTransform    rect    {  get { return _rect;} }
    public TextMarquee      marquee {  get { return _marquee;} }
    public Button           button  {  get { return _button;} }
    public ListItemBase     buttonInfo  {  get { return _buttonInfo;} }
    public LocaleString     locale  {  get { return _locale;} }
    public Text             text  {  get { return _text;} }
}
