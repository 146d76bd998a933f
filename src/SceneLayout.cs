using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The wiring that a scene's set-up holds and its scripts do not: a control's click, the events
/// set on it (cancel, select), its neighbours. The scenes, loaded with blank placeholders, make it
/// in code.
/// </summary>
public static class SceneLayout
{
	//---------------------------------------------------------
	/// <summary>
	/// The button of go (added when it has none), running onClick when it is submitted.
	/// </summary>
	public static Button button( GameObject go, UnityAction onClick )
	{
		Button b = go.GetComponent<Button>();
		if( b == null ) {
			b = go.AddComponent<Button>();
		}
		b.onClick.AddListener( onClick );
		return b;
	}

	/// <summary>
	/// A new button named name under parent, running onClick when it is submitted.
	/// </summary>
	public static Button button( Transform parent, string name, UnityAction onClick )
	{
		GameObject go = new GameObject( name, typeof(RectTransform) );
		go.transform.SetParent( parent, false );
		return button( go, onClick );
	}

	/// <summary>
	/// The child of parent named name, made when there is none.
	/// </summary>
	public static Transform child( Transform parent, string name )
	{
		Transform t = parent.Find( name );
		if( t == null ) {
			t = new GameObject( name, typeof(RectTransform) ).transform;
			t.SetParent( parent, false );
		}
		return t;
	}

	/// <summary>
	/// A new part of type T named name under parent, its own references blank placeholders as a
	/// loaded scene's (a part deeper than the scene's placeholders reach).
	/// </summary>
	public static T part<T>( Transform parent, string name ) where T : Component
	{
		GameObject go = new GameObject( name, typeof(RectTransform) );
		go.SetActive( false );
		go.transform.SetParent( parent, false );
		T c = go.AddComponent<T>();
		EngineRuntime.fillPlaceholders( c );
		go.SetActive( true );
		return c;
	}

	/// <summary>
	/// Runs call when an event of type id is sent to go (the event trigger set on it).
	/// </summary>
	public static void on( GameObject go, EventTriggerType id, UnityAction call )
	{
		EventTrigger trigger = go.GetComponent<EventTrigger>();
		if( trigger == null ) {
			trigger = go.AddComponent<EventTrigger>();
		}
		EventTrigger.Entry entry = new EventTrigger.Entry { eventID = id };
		entry.callback.AddListener( _ => call() );
		trigger.triggers.Add( entry );
	}

	/// <summary>
	/// Sets the serialized reference name of c (a field the scene fills, declared on c's class or
	/// a base class; c a component or an asset the scene holds) to value.
	/// </summary>
	public static void link( object c, string name, object value )
	{
		System.Type t = c.GetType();
		while( t.GetField( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) == null ) {
			t = t.BaseType;
		}
		t.GetField( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ).SetValue( c, value );
	}

	/// <summary>
	/// The yes and no buttons of a confirmation dialog, top to bottom, yes selected first; cancel
	/// on either runs no.
	/// </summary>
	public static void yesNo( Dialog dialog, UnityAction yes, UnityAction no )
	{
		Button yesButton = button( dialog.transform, "Yes", yes );
		Button noButton = button( dialog.transform, "No", no );
		on( yesButton.gameObject, EventTriggerType.Cancel, no );
		on( noButton.gameObject, EventTriggerType.Cancel, no );
		column( yesButton, noButton );
		dialog.setSelectObjects( yesButton.gameObject );
	}

	/// <summary>
	/// A rule panel's buttons, top to bottom: each shows its own rule and is a button on its own
	/// object (left and right change its value); submit goes on, cancel goes back, selecting one
	/// shows its caption. Gives the first, which the panel selects when it opens.
	/// </summary>
	public static GameObject rules( RuleButton[] rules, RuleDef.RULE_TYPE[] types, UnityAction onSubmit, UnityAction onCancel )
	{
		Selectable[] buttons = new Selectable[rules.Length];
		for( int i = 0; i < rules.Length; ++i ) {
			rules[i].setRuleType( types[i] );
			buttons[i] = button( rules[i].gameObject, onSubmit );
			link( rules[i], "_button", buttons[i] );
			on( rules[i].gameObject, EventTriggerType.Cancel, onCancel );
			on( rules[i].gameObject, EventTriggerType.Select, rules[i].OnSelect );
		}
		column( buttons );
		return buttons[0].gameObject;
	}

	/// <summary>
	/// Items that slide through the centre, left to right (the last on to the first when ring):
	/// a move goes to the neighbour through its menu item, not through a button's own
	/// neighbours. Each item's animator slides it out of or into the centre on the trigger of the
	/// move; the slide out ends with the event that its listener is waiting for.
	/// </summary>
	public static OnMoveMenuItem[] slides( bool ring, params GameObject[] items )
	{
		string[] moves = { "CenterToLeft", "CenterToRight", "LeftToCenter", "RightToCenter" };
		OnMoveMenuItem[] slides = new OnMoveMenuItem[items.Length];
		for( int i = 0; i < items.Length; ++i ) {
			Selectable selectable = items[i].GetComponent<Selectable>();
			if( selectable != null ) {
				selectable.navigation = new Navigation { mode = Navigation.Mode.None };
			}
			RuntimeAnimatorController controller = new RuntimeAnimatorController( "Center" );
			AnimationClip[] clips = new AnimationClip[moves.Length];
			for( int m = 0; m < moves.Length; ++m ) {
				controller.transition( null, moves[m], moves[m] );
				clips[m] = new AnimationClip { name = moves[m], length = 0.25f };
			}
			for( int m = 0; m < 2; ++m ) {
				clips[m].events = new[] { new AnimationEvent { time = clips[m].length, functionName = "onCallbackEvent", stringParameter = "SlideEnd" } };
			}
			controller.animationClips = clips;
			items[i].AddComponent<Animator>().runtimeAnimatorController = controller;
			items[i].AddComponent<UIAnimationEvent>();
			slides[i] = items[i].AddComponent<OnMoveMenuItem>();
		}
		for( int i = 0; i < items.Length; ++i ) {
			int left = ring ? ( i + items.Length - 1 ) % items.Length : i - 1;
			int right = ring ? ( i + 1 ) % items.Length : i + 1;
			link( slides[i], "_navigation", new OnMoveMenuItem.Navigation {
				selectOnLeft = left >= 0 ? items[left] : null,
				selectOnRight = right < items.Length ? items[right] : null,
			} );
		}
		return slides;
	}

	/// <summary>
	/// Links the controls top to bottom: up and down go to the neighbours, nowhere past the ends.
	/// </summary>
	public static void column( params Selectable[] items )
	{
		for( int i = 0; i < items.Length; ++i ) {
			Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };
			nav.selectOnUp = i > 0 ? items[i - 1] : null;
			nav.selectOnDown = i + 1 < items.Length ? items[i + 1] : null;
			items[i].navigation = nav;
		}
	}

	/// <summary>
	/// Links the controls left to right: left and right go to the neighbours, nowhere past the ends.
	/// </summary>
	public static void row( params Selectable[] items )
	{
		for( int i = 0; i < items.Length; ++i ) {
			Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };
			nav.selectOnLeft = i > 0 ? items[i - 1] : null;
			nav.selectOnRight = i + 1 < items.Length ? items[i + 1] : null;
			items[i].navigation = nav;
		}
	}
}
