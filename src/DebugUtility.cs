/*
 * Wraps Unity's logger in static methods marked Conditional on DEBUG, so builds without that
 * symbol drop every call to them, including the evaluation of the arguments.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class DebugUtility {
	private const string DEBUG_SYMBOL = "DEBUG";
	
	[Conditional(DEBUG_SYMBOL)]
	public static void logN(object message) {
		Debug.logger.Log(LogType.Log, message);
	}
	
	[Conditional(DEBUG_SYMBOL)]
	public static void logW(object message) {
		Debug.logger.Log(LogType.Warning, message);
	}

	[Conditional(DEBUG_SYMBOL)]
	public static void logW(object message, Object context) {
		Debug.logger.Log(LogType.Warning, message, context);
	}
	
	[Conditional(DEBUG_SYMBOL)]
	public static void logE(object message) {
		Debug.logger.Log(LogType.Error, message);
	}
	
	[Conditional(DEBUG_SYMBOL)]
	public static void exception(Exception e) {
		Debug.logger.LogException(e);
	}
	
	[Conditional(DEBUG_SYMBOL)]
	public static void assert(bool condition, object message) {
		// Only a failed condition is logged, at Assert level, and nothing is thrown.
		if(condition) return;
		
		Debug.logger.Log(LogType.Assert, message);
	}
}
