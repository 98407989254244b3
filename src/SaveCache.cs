/*
 * Copies selected fields of a decoded reply into GlobalInfo. Only message 30001 is handled: its
 * flag "Y" sets GlobalInfo.g_bIsInitFundsPwd true and any other value sets it false; all other ids
 * change nothing and return true.
 */
using System;
using ToolsLibrary;

namespace BizComm
{
    class SaveCache
    {
        public static SaveCache Instance()
        {
            return new SaveCache();
        }

        public bool SaveToCache(MessageStruct msg)
        {
            bool flag = true;

            try
            {
                switch (msg.MsgId)
                {
                    case 30001:
                        {
                            MyDictionary<string, object> ret = msg.Content as MyDictionary<string, object>;
                            // Content that is not a MyDictionary, such as the ServiceMsgHead of a
                            // failed reply, is skipped and the global flag keeps its previous
                            // value.
                            if (ret != null)
                            {
                                string IsFundsInitPasswordOk = ret.GetTypeData<string>(SystemKey.Key_MoneyInOut_BankInfo_IsInitFundsPWD);
                                // The comparison is case-sensitive, so "y" counts as false. A null
                                // value throws here and is caught, making the method return false
                                // without changing the flag.
                                if (IsFundsInitPasswordOk.Equals("Y"))
                                {
                                    GlobalInfo.g_bIsInitFundsPwd = true;
                                }
                                else
                                {
                                    GlobalInfo.g_bIsInitFundsPwd = false;
                                }
                            }
                        } break;
                }
            }
            catch (Exception x)
            {
                flag = false;
                Logger.wirte(MsgType.Error, x.Message);
            }

            return flag;
        }
    }
}
