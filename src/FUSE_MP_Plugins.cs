#define FUSE_MP_IMPORT_ENABLED

using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class FUSE_MP_Plugins
{
#if FUSE_MP_IMPORT_ENABLED
    // void FUSE_MP_Initialize(wchar_t const* sessionTemplate)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_Initialize([MarshalAs(UnmanagedType.LPWStr)] string sessionTemplate);

    // void FUSE_MP_OpenLiveContext(int userid)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_OpenLiveContext(int userid);

    // int FUSE_MP_CreateLobby(int userId)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_CreateLobby(int userId);

    // bool FUSE_MP_JoinLobbyByHandle(wchar_t* handleId, int userid, bool is_local_user_add)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_JoinLobbyByHandle(
        [MarshalAs(UnmanagedType.LPWStr)] string handleId,
        int userid,
        bool is_local_user_add);

    // bool FUSE_MP_IsLobbyCreated()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsLobbyCreated();

    // bool FUSE_MP_IsInLobby()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsInLobby();

    // bool FUSE_MP_StartGame(wchar_t* sessionTemplate)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_StartGame(
        [MarshalAs(UnmanagedType.LPWStr)] string sessionTemplate);

    // void FUSE_MP_SetSessionSearchMetadata(SessionSearchMetadata* data);
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_SetSessionSearchMetadata(ref FUSE_MP.SessionSearchMetadata data);

    // bool FUSE_MP_IsFinishedSetSessionSearchMetadata()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedSetSessionSearchMetadata();

    // void FUSE_MP_ClearSessionSearchMetadata()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_ClearSessionSearchMetadata();

    // bool FUSE_MP_IsFinishedClearSessionSearchMetadata()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedClearSessionSearchMetadata();

    // void FUSE_MP_SearchGame(wchar_t* sessionTemplate, wchar_t* searchFilter, bool friendOnly)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_SearchGame(
        [MarshalAs(UnmanagedType.LPWStr)] string sessionTemplate,
        [MarshalAs(UnmanagedType.LPWStr)] string searchFilter, bool friendOnly);

    // bool FUSE_MP_IsFinishedSearchGame()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedSearchGame();

    // int FUSE_MP_SearchedGameSessionNum()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_SearchedGameSessionNum();

    // wchar_t* FUSE_MP_SearchedGameSessionInfo(uint32_t listIndex)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_SearchedGameSessionInfo(
        uint listIndex);

    // bool FUSE_MP_JoinToSearchedGameSession(uint32_t listIndex)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_JoinToSearchedGameSession(
        uint listIndex);

    // void FUSE_MP_GetHandleId(wchar_t* xbox_user_id)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_GetHandleId([MarshalAs(UnmanagedType.LPWStr)] string xbox_user_id);

    // bool FUSE_MP_IsFinishedGetHandleId()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedGetHandleId();

    // wchar_t* FUSE_MP_GottenHandleId()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GottenHandleId();

    // void FUSE_MP_GetSessionByHandle(wchar_t* session_handle)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_GetSessionByHandle([MarshalAs(UnmanagedType.LPWStr)] string session_handle);

    // bool FUSE_MP_IsFinishedGetSessionByHandle()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedGetSessionByHandle();

    // void FUSE_MP_GetLobbySession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_GetLobbySession();

    // bool FUSE_MP_IsFinishedGetLobbySession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedGetLobbySession();

    // void FUSE_MP_GetGameSession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_GetGameSession();

    // bool FUSE_MP_IsFinishedGetGameSession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedGetGameSession();

    // void FUSE_MP_WriteGottenSession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_WriteGottenSession();

    // bool FUSE_MP_IsFinishedWriteGottenSession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedWriteGottenSession();

    // void FUSE_MP_SetGottenSessionPropertyRestriction(bool restrict)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_SetGottenSessionPropertyRestriction(
        bool restrict);

    // wchar_t* FUSE_MP_GottenSessionCustomProperty(wchar_t* name)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GottenSessionCustomProperty(
        [MarshalAs(UnmanagedType.LPWStr)] string name);

    // wchar_t* FUSE_MP_GottenSessionSearchHandle()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GottenSessionSearchHandle();

    // bool FUSE_MP_JoinToGottenSession()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_JoinToGottenSession();

    // int FUSE_MP_LobbyMemberIndex(wchar_t* xbox_user_id)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_LobbyMemberIndex([MarshalAs(UnmanagedType.LPWStr)] string xbox_user_id);

    // int FUSE_MP_LobbyMemberNum()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_LobbyMemberNum();

    // int FUSE_MP_SetAutoFillMembersDuringMatchmaking(bool autoFill)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_SetAutoFillMembersDuringMatchmaking(bool autoFill);

    // void FUSE_MP_SetGameHostToMyDevice()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_SetGameHostToMyDevice();

    // bool FUSE_MP_IsFinishedSetGameHost()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedSetGameHost();

    // bool FUSE_MP_IsInGame()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsInGame();

    // wchar_t* FUSE_MP_GameSessionInfo()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GameSessionInfo();

    // bool FUSE_MP_JoinGame(wchar_t* sessionName, wchar_t* sessionTemplateName)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_JoinGame(
        [MarshalAs(UnmanagedType.LPWStr)] string sessionName,
        [MarshalAs(UnmanagedType.LPWStr)] string sessionTemplateName);

    // int FUSE_MP_GameMemberNum()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_GameMemberNum();

    // wchar_t* FUSE_MP_GameMemberInfo(int index)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GameMemberInfo(int index);

    // int FUSE_MP_GameMemberMemberId(int index)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_GameMemberMemberId(int index);

    // wchar_t* FUSE_MP_GameMemberXboxUserId(int index)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GameMemberXboxUserId(int index);

    // int FUSE_MP_GameMemberIndex(wchar_t* xbox_user_id)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_GameMemberIndex([MarshalAs(UnmanagedType.LPWStr)] string xbox_user_id);

    // int FUSE_MP_GameHostMemberIndex()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_GameHostMemberIndex();

    // int FUSE_MP_GameLocalMemberIndex()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_GameLocalMemberIndex();

    // int FUSE_MP_SetLobbyCustomProperty(wchar_t* name, wchar_t* value, bool synchronized)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_SetLobbyCustomProperty(
        [MarshalAs(UnmanagedType.LPWStr)] string name,
        [MarshalAs(UnmanagedType.LPWStr)] string value,
        bool synchronized);

    // wchar_t* FUSE_MP_LobbyCustomProperty(wchar_t* name)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_LobbyCustomProperty(
        [MarshalAs(UnmanagedType.LPWStr)] string name);

    // int FUSE_MP_SetGameCustomProperty(wchar_t* name, wchar_t* value, bool synchronized)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern int FUSE_MP_SetGameCustomProperty(
        [MarshalAs(UnmanagedType.LPWStr)] string name,
        [MarshalAs(UnmanagedType.LPWStr)] string value,
        bool synchronized);

    // bool FUSE_MP_IsFinishedSetCustomProperty(bool synchronized)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedSetCustomProperty(bool synchronized);

    // wchar_t* FUSE_MP_GameCustomProperty(wchar_t* name)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GameCustomProperty(
        [MarshalAs(UnmanagedType.LPWStr)] string name);

    // wchar_t* FUSE_MP_GameMemberConnectionAddress(int index)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_GameMemberConnectionAddress(int index);

    // void FUSE_MP_SetLobbyJoinabilityClosed(bool isClosed)
     [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_SetLobbyJoinabilityClosed(bool isClosed);

    // bool FUSE_MP_IsLobbyJoinabilityClosed()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsLobbyJoinabilityClosed();

    // bool FUSE_MP_FindMatch(wchar_t* hopperName, SessionSearchMetadata* attributeData, bool autoRetry, int timeoutSec)
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_FindMatch(
        [MarshalAs(UnmanagedType.LPWStr)] string hopperName,
        ref FUSE_MP.SessionSearchMetadata attributeData,
        bool autoRetry,
        int timeoutSec);

    // bool FUSE_MP_IsFinishedFindMatch()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsFinishedFindMatch();

    // void FUSE_MP_CancelMatch()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_CancelMatch();

    // bool FUSE_MP_IsMatchmakingBusy()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsMatchmakingBusy();

    // void FUSE_MP_LeaveGame()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_LeaveGame();

    // void FUSE_MP_Disconnect()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern void FUSE_MP_Disconnect();

    // bool FUSE_MP_IsDisconnected()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool FUSE_MP_IsDisconnected();

    // wchar_t* FUSE_MP_DoWork()
    [DllImport("FuseMultiplayer", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr FUSE_MP_DoWork();

#endif
}
