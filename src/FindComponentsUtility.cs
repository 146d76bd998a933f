using System;
using UnityEngine;

public static class FindComponentsUtility {
	public static void findObject<Type>(Transform obj, string name, out Type output) where Type : class {
		output = null;

		var child = obj.FindChildRecursively(name);
		if(child == null) {
			#if DEBUG && LOG
			Debug.LogWarning("child is null");
			#endif
			return;
		}

		findObject(child, out output);
	}
	
	public static void findObject<Type1, Type2>(Transform obj, string name, out Type1 output1, out Type2 output2) where Type1 : class where Type2 : class {
		output1 = null;
		output2 = null;
		
		var child = obj.FindChildRecursively(name);
		if(child == null) {
			#if DEBUG && LOG
			Debug.LogWarning("child is null");
			#endif
			return;
		}
		
		findObject(child, out output1);
		findObject(child, out output2);
	}

	public static void findObject<Type1, Type2, Type3>(Transform obj, string name, out Type1 output1, out Type2 output2, out Type3 output3) where Type1 : class where Type2 : class where Type3 : class {
		output1 = null;
		output2 = null;
		output3 = null;
		
		var child = obj.FindChildRecursively(name);
		if(child == null) {
			#if DEBUG && LOG
			Debug.LogWarning("child is null");
			#endif
			return;
		}
		
		findObject(child, out output1);
		findObject(child, out output2);
		findObject(child, out output3);
	}


	public static void findObject<Type1, Type2>(Transform obj, out Type1 output1, out Type2 output2) where Type1 : class where Type2 : class {
		findObject(obj, out output1);
		findObject(obj, out output2);
	}

	public static void findObject<Type1, Type2, Type3>(Transform obj, out Type1 output1, out Type2 output2, out Type3 output3) where Type1 : class where Type2 : class where Type3 : class {
		findObject(obj, out output1);
		findObject(obj, out output2);
		findObject(obj, out output3);
	}

	public static void findObject<Type>(Transform obj, out Type output) where Type : class {
		var type = typeof(Type);
		if(type == typeof(GameObject)) {
			findObjectGameObject(obj, out output);
			return;
		}

		output = null;
		if(obj == null) {
			#if DEBUG && LOG
			Debug.LogWarning("obj is null");
			#endif
			return;
		}
		output = obj.GetComponent<Type>();
	}

	private static void findObjectGameObject<Type>(Transform obj, out Type output) where Type : class {
		output = null;
		if(obj == null) {
			#if DEBUG && LOG
			Debug.LogWarning("obj is null");
			#endif
			return;
		}
		output = obj.gameObject as Type;
	}
}
