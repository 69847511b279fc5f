using System;

namespace NorneRio.Class
{
    class UserManager
    {
        //单例模式
        private static UserManager instance = null;
        private static readonly object syncLock = new object();

        public static UserManager GetInstance()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new UserManager();
                    }
                }
            }

            return instance;
        }

        private UserManager() { }

        public int id;
        public String mobilephone = "";
        public String nickname = "";
        public String loginType = "";
        public int userType;
        public int points;
        public int expireTime;
        public String lastLoginIP = "";
        public int lastLoginTime;
        public int registerTime;
        public int isVipAvailable;

        //登录后服务器返回的用户id大于0
        public bool isLogin()
        {
            return id > 0;
        }
    }
}
