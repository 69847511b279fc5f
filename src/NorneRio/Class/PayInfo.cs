using System;

namespace NorneRio.Class
{
    public class PayInfo
    {
        public int id;
        public int fee;
        public int productID;
        public String outTradeNo;
    }
}
