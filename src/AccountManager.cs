/*
 * Exposes account and friend queries as a scene singleton, but nearly every member returns a fixed
 * empty or invalid value. Counts are 0, ids and handles are Invalid, getFriend gives null, and the
 * list and session methods do nothing. Only getNickname reaches out, returning the persona name
 * from the SteamManager singleton. Friend wraps a native pointer whose only use is a nonzero
 * check.
 */
using System;
using hxnn.account;
using hxnn.error;
using hxnn.sns;
using hxnn.friends;
using hxnn.system;

/// <summary>
/// ストアアカウント/フレンド管理
/// </summary>
public class AccountManager : SingletonBaseWithGameObject<AccountManager>
{
	public struct FriendInfo
	{
		public Presence presence;
		public bool isFavorite;
		public bool isNewly;
		public bool isValid;

		/// <summary>
		/// All fields keep their defaults: presence is empty and every flag is false.
		/// </summary>
		public static FriendInfo create()
		{
			return new FriendInfo();
		}

		public struct Presence
		{
			public static Presence create()
			{
				return new Presence();
			}
		}

	}

    public class Friend
    {
        private System.IntPtr _pFriend = System.IntPtr.Zero;
        private FriendInfo _info = FriendInfo.create();

        public FriendInfo info {
            get {
                return _info;
            }
        }

        /// <summary>
        /// updateCache's result is discarded, so init never reports whether the pointer was zero.
        /// </summary>
        public void init (System.IntPtr pFriend) {
            _pFriend = pFriend;
            updateCache();
        }

        public void clear () {
            _pFriend = System.IntPtr.Zero;
            _info = FriendInfo.create();
        }

        /// <summary>
        /// Always false; nothing refreshes info here.
        /// </summary>
        public bool update () {
            return false;
        }

        private bool updateCache () {
            if(_pFriend == System.IntPtr.Zero) {
                return false;
            }
            return true;
        }
    }

    public int friendCount {
        get { return 0; }
    }

    public int blockUserCount {
        get { return 0; }
    }

    /// <summary>
    /// 初期化登録
    /// </summary>
    public void init () {
    }


    public Uid getUid () {
        return Uid.Invalid;
    }

    public UserHandle getUserHandle () {
        return UserHandle.Invalid;
    }

    public string getNickname () {
        return SingletonBaseWithGameObject<SteamManager>.getInstance().getPersonaName();
    }

    
    public void getFriendInfos ( FriendFilter filter ) {
    }

    
    public void updateFriendInfos () {
    }

    /// <summary>
    /// Always null, so callers indexing friends must handle a null Friend.
    /// </summary>
    public Friend getFriend(int index ) {
        return null;
    }

    
    public void getBlockUsers () {
    }
    
    public NetworkServiceAccountId getBlockUserNsaId ( int index ) {
        return NetworkServiceAccountId.Invalid;
    }
    
    public void declareOpenOnlinePlaySession() {
    }
    
    public void declareCloseOnlinePlaySession() {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}
