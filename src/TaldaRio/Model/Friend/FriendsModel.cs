/*
 * Typed views over friend-list data held in Hashtable-backed objects: a friend entry with its
 * relationship, game, game type and server, the related user, and friend requests. Scalar fields
 * are read from the backing object on each access, while child wrappers are built in UpdateObject
 * overrides after base.UpdateObject runs. The dirty flag travels down through SetDirty overrides
 * and is gathered back up by IsDirty overrides, so a change deep in a child marks its parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
    public class FriendExtract : SFSObjectWrapper<FriendExtract>
    {
        public FriendExtract(object obj) : base(obj)
        {}

        public UserFriend Relationship { get; private set; }

        public VideoGame VideoGame { get; private set; }

        public VideoGameType VideoGameType { get; private set; }

        public Server Server { get; private set; }

        public long LastLogin { get; private set; }


        public override void UpdateObject()
        {
            base.UpdateObject();

            // Relationship, VideoGame and VideoGameType fall back to an empty Hashtable when their
            // key is missing, while Server alone falls back to null; PreferedSort's first key
            // tests whether Server is null.
            Relationship = SFSObjectWrapper<UserFriend>.CreateOrNull(GetObject( "relationship", new Hashtable() ));
            VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(GetObject( "videoGame", new Hashtable() ));
            VideoGameType = SFSObjectWrapper<VideoGameType>.CreateOrNull(GetObject( "videoGameType", new Hashtable() ));
            Server = SFSObjectWrapper<Server>.CreateOrNull(GetObject( "server", null ));
            // LastLogin is -1 when the key is absent.
            LastLogin = GetLong("lastLogin", -1);
        }

        /// <summary>
        /// Relationship must be non-null here. Because SetDirty(true) propagates, marking this
        /// entry also re-marks VideoGame and Server, not only Relationship.
        /// </summary>
        public void SetFavorite(bool fav)
        {
            Relationship.SetFavorite(fav);

            if (Relationship.IsDirty())
            {
                SetDirty(true);
            }
        }

        public static IComparer<FriendExtract> PreferedSort()
        {
            return new FriendsPreferedSort();
        }

        private class FriendsPreferedSort : IComparer<FriendExtract>
        {
            public int Compare(FriendExtract x, FriendExtract y)
            {
                // Keys in priority order are: whether a Server is present, then the Favourite
                // flag, then LastLogin. Each is inverted with ~ and joined with |, and Ord yields
                // the int. Both x.Relationship and y.Relationship must be non-null.
                return (~Comparison.Of(x.Server != null, y.Server != null) 
                    | ~Comparison.Of(x.Relationship.Favourite, y.Relationship.Favourite) 
                    | ~Comparison.Of(x.LastLogin, y.LastLogin)).Ord;
            }
        }

        /// <summary>
        /// Pushes the flag to whichever of Relationship, VideoGame and Server are non-null, so
        /// SetDirty(false) clears the whole entry in one call.
        /// </summary>
        public override void SetDirty( bool dirty )
        {
            base.SetDirty(dirty);
            
            if( Relationship != null )
            {
                Relationship.SetDirty(dirty);
            }
            
            if( VideoGame != null )
            {
                VideoGame.SetDirty(dirty);
            }
            
            if( Server != null )
            {
                Server.SetDirty(dirty);
            }
        }
        
        public override bool IsDirty()
        {
            // True if this object or any non-null child listed here is dirty; a favourite change
            // on Relationship therefore makes the entry report dirty even when its own flag is
            // clear.
            return ( base.IsDirty() 
                    || ( Relationship != null && Relationship.IsDirty() )
                    || ( VideoGame != null && VideoGame.IsDirty() )
                    || ( Server != null && Server.IsDirty() ) );
        }

    }

    public class UserFriend : SFSObjectWrapper<UserFriend>
    {
        public UserFriend(object obj) : base(obj)
        {
        }

        public User Friend { get; private set; }

        /// <summary>
        /// Read live from the backing object, so SetFavorite's SetBool is visible at once.
        /// </summary>
        public bool Favourite { get { return GetBool("favourite", false ); } }
        
        public bool Banned { get { return GetBool("banned", false ); } }
        
        public long LastUpdate { get { return GetLong("lastUpdate", -1); } }
        
        public enum AuthType { Facebook, Miniplay, Gamescom, Talsavik, Unkown };
        /// <summary>
        /// Parsed anew on every read from the "authType" string, which is empty when the key is
        /// missing.
        /// </summary>
        public AuthType authType { get { return ParseAuthType(_authType); } }

        private string _authType { get { return GetString("authType", string.Empty ); } }
        
        public override void UpdateObject()
        {
            base.UpdateObject();

            Friend = SFSObjectWrapper<User>.CreateOrNull(GetObject( "friend", new Hashtable() ));
        }

        public void SetFavorite(bool fav)
        {
            SetBool("favourite", fav);
            SetDirty(true);
        }

        AuthType ParseAuthType( string type )
        {
            return type.ToEnum<AuthType>();
        }

        public bool ShouldShowRealName()
        {
            return authType == AuthType.Facebook;
        }

        /// <summary>
        /// Friend must be non-null. Example: Facebook auth with RealName "Ana" gives "Ana"; with an
        /// empty RealName it falls back to Nickname; any other auth type always uses Nickname. An
        /// empty result becomes PLACEHOLDER_NAME.
        /// </summary>
        public string GetDisplayName()
        {
            string name = ShouldShowRealName() 
                ? (!string.IsNullOrEmpty(Friend.RealName) ? Friend.RealName : Friend.Nickname) 
                : Friend.Nickname;
            
            return !string.IsNullOrEmpty(name) ? name : FriendListManager.PLACEHOLDER_NAME;
        }

        /// <summary>
        /// Keeps Friend's flag in step so IsDirty below and the owning FriendExtract see the same
        /// state.
        /// </summary>
        public override void SetDirty( bool dirty )
        {
            base.SetDirty(dirty);
            
            if( Friend != null )
            {
                Friend.SetDirty(dirty);
            }
        }
        
        public override bool IsDirty()
        {
            return ( base.IsDirty() 
                    || ( Friend != null && Friend.IsDirty() ) );
        }
    }

    public class User : SFSObjectWrapper<User>
    {
        public User(object obj) : base(obj)
        {
        }
        
        public long Id { get { return GetLong("id", -1); } }
        
        public string Nickname { get; private set; }
        
        public string RealName { get; private set; }

        /// <summary>
        /// Defaults to "en" when the key is missing.
        /// </summary>
        public string Locale { get { return GetString("locale", "en" ); } }
        
        public override void UpdateObject()
        {
            base.UpdateObject();
            
            // The value is HTML-decoded first, and a null or empty result is stored as
            // string.Empty, so Nickname and RealName are never null after UpdateObject.
            string nickname = UnicodeUtils.FromHtmlEncodeToString( GetString("nickname", string.Empty ));
            Nickname = !string.IsNullOrEmpty ( nickname ) ? nickname : string.Empty;

            string realName = UnicodeUtils.FromHtmlEncodeToString( GetString("realName", string.Empty ));
            RealName = !string.IsNullOrEmpty( realName ) ? realName : string.Empty;
        }
    }

    public class VideoGame : SFSObjectWrapper<VideoGame>
    {
        public VideoGame(object obj) : base(obj)
        {
        }

        public short Id { get { return GetShort("id", -1); } }
    }

    public class VideoGameType : SFSObjectWrapper<VideoGameType>
    {
        public VideoGameType(object obj) : base(obj)
        {
        }
        
        public short Id { get { return GetShort("id", -1); } }
        /// <summary>
        /// GameName is taken from the "uid" key and is empty when that key is missing.
        /// </summary>
        public string GameName { get { return GetString("uid", string.Empty); } }
    }

    public class Server : SFSObjectWrapper<Server>
    {
        public Server(object obj) : base(obj)
        {
        }
        
        public short Id { get { return GetShort("id", -1); } }
    }

    public class UserFriendRequest : SFSObjectWrapper<UserFriendRequest>
    {
        public UserFriendRequest(object obj) : base(obj)
        {
        }

        public User User { get; private set; }
        
        public User Friend { get; private set; }
        
        public long LastUpdate { get { return GetLong("lastUpdate", -1); } }

        /// <summary>
        /// User must be non-null. Example: User.Id 42 with the client's IdUser 7 gives true; equal
        /// ids give false.
        /// </summary>
        public bool IsSent { get { return (User.Id != GameClient.Instance.IdUser); }}

        public override void UpdateObject()
        {
            base.UpdateObject();
            
            // Both children fall back to null when their key is missing, so User and Friend may be
            // null; IsSent does not check for this.
            User = SFSObjectWrapper<User>.CreateOrNull(GetObject( "user", null));
            Friend = SFSObjectWrapper<User>.CreateOrNull(GetObject( "friend", null));
        }

        public override void SetDirty( bool dirty )
        {
            base.SetDirty(dirty);
            
            if( User != null )
            {
                User.SetDirty(dirty);
            }
            
            if( Friend != null )
            {
                Friend.SetDirty(dirty);
            }
        }
        
        public override bool IsDirty()
        {
            return ( base.IsDirty() 
                    || ( User != null && User.IsDirty() )
                    || ( Friend != null && Friend.IsDirty() ) );
        }
    }
}
