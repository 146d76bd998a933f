/*
 * Shows a row of star icons for a count and starts the animation of the star matching a win count.
 */
using UnityEngine;


public class WinStarUI : MonoBehaviour
{

	[SerializeField]
	private GameObject[] _starIcons;
	[SerializeField]
	private Animator[] _starAnimators;
	public virtual void init( int setCount )
	{

		if( _starIcons != null )
		{
			// Icons below setCount are shown and the rest hidden; entries rejected by isValidIndex
			// and null entries are skipped, so a setCount beyond the array is tolerated.
			for (int i=0; i<setCount; i++)
			{
				if( ArrayExtension.isValidIndex<GameObject>( _starIcons, i ) == false )
				{
					continue;
				}

				GameObject obj = _starIcons[ i ];
				if( obj == null )
				{
					continue;
				}

				obj.SetActive( true );
			}

			int starIconsLength = _starIcons.Length;
			for (int i=setCount; i<starIconsLength; i++)
			{
				if( ArrayExtension.isValidIndex<GameObject>( _starIcons, i ) == false )
				{
					continue;
				}

				GameObject obj = _starIcons[ i ];
				if( obj == null )
				{
					continue;
				}

				obj.SetActive( false );
			}
		}

	}

	public void setWinUI( int winCount )
	{
		// winCount is one-based: 3 starts the animator at index 2, and a count with no matching
		// animator does nothing.
		int idx = winCount-1;
		if( _starAnimators == null || ArrayExtension.isValidIndex<Animator>( _starAnimators, idx ) == false )
		{
			return;
		}
		UIUtility.startAnimation( _starAnimators[ idx ] );
	}
}
