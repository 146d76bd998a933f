///
/// カメラコントローラ.
///
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MainMenuCamera : MonoBehaviour
{
	// Inspector Components.
	[SerializeField]
	float _waitDuration;
	[SerializeField]
	float _moveDuration;

	// User methods.
	public void moveCamera(Vector3 target) {
		// Each call starts a new coroutine, and calls that overlap leave both coroutines writing
		// the position.
		StartCoroutine(move(target));
	}

	IEnumerator move(Vector3 target) {
		yield return new WaitForSeconds(_waitDuration);

		float elapsedTime = 0.0f;
		Vector3 startPosition = this.transform.position;
		// Lerp clamps the fraction, so the last step lands on the target; for example, with a 2
		// second move and a frame ending at 2.2 seconds, t is 1.1. A zero duration skips the loop
		// and leaves the camera where it is.
		while(elapsedTime < _moveDuration) {
			elapsedTime += Time.deltaTime;
			this.transform.position = Vector3.Lerp(startPosition, target, elapsedTime / _moveDuration);
			yield return null;
		}

		yield return null;
	}
}
