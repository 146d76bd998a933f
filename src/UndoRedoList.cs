/*
 * Keeps a history of do/undo action pairs with a cursor: _index counts the commands currently
 * applied, undo moves it back one, and redo moves it forward one.
 */
using System;
using System.Collections.Generic;

public class UndoRedoList {
	private class Command
	{
		private Action _redo;
		private Action _undo;

		public Command(Action redo, Action undo)
		{
			_redo = redo;
			_undo = undo;
		}

		public void redo()
		{
			// A null action is skipped, but the cursor still moves.
			if(_redo == null) return;
			_redo();
		}

		public void undo()
		{
			if(_undo == null) return;
			_undo();
		}
	}

	private int _index;
	private List<Command> _doList = new List<Command>();

	public UndoRedoList() {
	}

	public void doCommand(Action redo, Action undo)
	{
		// A new command first discards everything after the cursor: with 5 commands and 2 undone,
		// the last 2 are dropped before the new one is added and run.
		for(var i = _doList.Count-1; i >= _index; --i)
		{
			_doList.RemoveAt(i);
		}
		_doList.Add(new Command(redo, undo));
		redoCommand();
	}

	public void redoCommand()
	{
		if(_index >= _doList.Count) return;
		_doList[_index].redo();
		_index++;
	}

	public void undoCommand()
	{
		if(_index <= 0) return;
		_index--;
		_doList[_index].undo();
	}

	public void clear()
	{
		_index = 0;
		_doList.Clear();
	}
}
