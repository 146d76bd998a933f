/* Stand-in for the Windows call GetKeyState (user32.dll) that EntryScene imports: no key is held. */
short GetKeyState(int nVirtKey)
{
	(void)nVirtKey;
	return 0;
}
