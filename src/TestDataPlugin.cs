/*
 * Works out whether the plugin is registered by reading a stored key from the settings and testing
 * it against store host names. The constructor runs RefreshRegisterAsync, which resets the public
 * fields, loads and trims the key, and calls CompareAsync. CompareAsync may read a date from the
 * key's first twelve characters. It then shortens each store URL with _getShortUrl and checks it
 * through Compare, which in turn calls Decryption. Results are left in IsRegisted, IsExpired,
 * StoreUrl and ErrorMessage for callers to read after construction or after another refresh.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    public class TestDataPlugin
    {
        /// <summary>
        /// The trimmed key text. CompareAsync may cut its first twelve characters off before the
        /// URL comparison.
        /// </summary>
        private string db;
        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        public string ErrorMessage = "";

        public TestDataPlugin()
        {
            // The constructor blocks until the check finishes, so a new instance already holds its
            // results.
            RefreshRegisterAsync().Wait();
        }

        public async Task RefreshRegisterAsync()
        {
            StoreUrl = "";
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";

            var p = EngineContext.Current.Resolve<ISettingService>();
            // If no setting service resolves, the method returns with every flag false and
            // StoreUrl and ErrorMessage empty.
            if (p == null) return;

            // 加载授权密钥
            var s = await p.GetSettingByKeyAsync<string>(PluginLog.SystemName3, "");
            // A missing or blank setting becomes empty text, so the Trim below never runs on null.
            if (string.IsNullOrWhiteSpace(s))
            {
                s = "";
            }

            db = s.Trim();

            // For these two exact values the method returns before any comparison, which leaves
            // IsRegisted false and ErrorMessage empty.
            if (db.Equals("10101010") || db.Equals("20202020"))
                return;

            // 比较位置
            await CompareAsync();
        }

        private string _getShortUrl(string a)
        {
            a = (a ?? "").Trim().ToLower();

            if (a.StartsWith("!"))
            {
                a = a.Substring(1);
            }

            a = a.Replace(@"\W", "").Replace("_", "");
            if (a.EndsWith("!"))
            {
                a = a.Substring(0, a.Length - 1);
            }
            if (a.StartsWith("www."))
            {
                a = a.Substring(4, a.Length - 4);
            }
            if (string.IsNullOrEmpty(a))
            {
                a = "";
            }

            return a.Trim();
        }

        private async Task CompareAsync()
        {
            // 默认值
            var sn = "";

            // 获取商店
            var _storeService = EngineContext.Current.Resolve<IStoreService>();
            // 商店列表
            var stores = await _storeService.GetAllStoresAsync();

            // A key that does not start with "FFFF" or is shorter than twelve characters skips the
            // date step. The whole key is then compared with an empty date string.
            if (!string.IsNullOrWhiteSpace(db) && db.StartsWith("FFFF") && db.Length >= 12)
            {
                // The two characters at positions 10–11 choose the variant. Any other pair also
                // falls through to the plain comparison.
                var aes = db.Substring(10, 2);
                if (aes.Equals("FB") || aes.Equals("8b"))
                {
                    // 日
                    var c_10 = 0;
                    // 月
                    var c_day = 0;
                    // 年
                    var c_sale = 0;

                    // Positions 2–3, 4–5 and 6–9 are parsed as day, month and year, each stored
                    // with an added offset. Text that fails to parse, or a field of zero, stops
                    // registration with a message.
                    if (!int.TryParse(db.Substring(2, 2), out c_10) || !int.TryParse(db.Substring(4, 2), out c_day) || !int.TryParse(db.Substring(6, 4), out c_sale))
                    {
                        IsRegisted = false;
                        ErrorMessage = "productDescriptors 无效的激活码";
                    }
                    else if (c_10 == 0 || c_day == 0 || c_sale == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = "productDescriptors 无效的激活码（2）";
                    }
                    else
                    {
                        // Removing the offsets gives the real date parts. For example, a day field
                        // of 41 gives day 5.
                        c_10 -= 36;
                        c_day -= 32;
                        c_sale -= 4136;

                        DateTime? ut = null;
                        try
                        {
                            // A combination that is not a real date, such as month 13, makes the
                            // DateTime constructor throw. The catch turns that into null.
                            ut = new DateTime(c_sale, c_day, c_10);
                        }
                        catch
                        {
                            ut = null;
                        }

                        if (ut == null)
                        {
                            ErrorMessage = "productDescriptors 无效的（3）";
                            IsRegisted = false;
                        }
                        else
                        {
                            // 一年后过期
                            var gqdate = ((DateTime)ut);
                            // Expiry is one year after the decoded date, plus two days of grace.
                            // It is compared with PluginLog.NopCommerceReleaseDate, not the
                            // current clock.
                            gqdate = gqdate.AddYears(1);

                            if (gqdate.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                ErrorMessage = "productDescriptors 插件已到期，上次使用超过365天";
                                IsRegisted = false;
                                IsExpired = true;
                            }
                            else
                            {
                                // The "8b" variant sets IsRegisted right away and keeps the first
                                // store's full Url. If that store has no Url, the code goes on to
                                // the URL loop with IsRegisted already true, so the second attempt
                                // below is skipped.
                                if (aes.Equals("8b"))
                                {
                                    IsRegisted = true;
                                    // 默认是第一个域名
                                    var store = stores.FirstOrDefault();
                                    if (store != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(store.Url))
                                        {
                                            StoreUrl = store.Url;
                                            return;
                                        }
                                    }
                                }

                                // The first twelve characters are dropped, so only the rest of the
                                // key is compared. The decoded date, formatted as yyMMdd, goes
                                // into the XOR key.
                                db = db.Substring(12);
                                sn = ((DateTime)ut).ToString("yyMMdd");
                            }
                        }
                    }
                }
            }

            // Each store with a non-blank Url is shortened and tested, and the loop stops at the
            // first match. If none match, StoreUrl keeps the last store tried.
            foreach (var store in stores)
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    StoreUrl = _getShortUrl(store.Url);

                    // 比较授权
                    if (Compare(StoreUrl.ToCharArray(), db, sn))
                    {
                        IsRegisted = true;
                        break;
                    }
                }
            }

            // Only when no store URL matched does a second attempt use the host of the current
            // request.
            if (!IsRegisted)
            {
                // 获取当前站点域名
                var _webHelper = EngineContext.Current.Resolve<IWebHelper>();
                string storeLocation = _webHelper.GetStoreHost(false);

                // 第2次尝试
                StoreUrl = _getShortUrl(storeLocation);

                // 比较授权
                if (Compare(StoreUrl.ToCharArray(), db, sn))
                {
                    IsRegisted = true;
                }
            }
        }

        private string Decryption(char[] urlCharArray, char[] keyCh)
        {
            var ss = new StringBuilder();

            // The output has one character per URL character, so its length equals the shortened
            // URL's length whatever the key's length.
            for (short i = 0; i < urlCharArray.Length; i++)
            {
                string tmp;
                // URL characters within the key's length are XORed with the key character at the
                // same position.
                if (i < keyCh.Length)
                {
                    //小于KEY长度
                    tmp = (urlCharArray[i] ^ keyCh[i]).ToString();
                }
                else
                {
                    // URL characters past the end of the key are XORed with 70 instead.
                    tmp = (urlCharArray[i] ^ 70).ToString();
                }

                // Only the last decimal digit of each XOR value is kept. For example, 'a' (97) XOR
                // 'P' (80) is 49, which gives '9', so the result is a string of digits.
                ss.Append(tmp.Last());
            }

            return ss.ToString();
        }

        private bool Compare(char[] urlCharArray, string sn = "", string key = "")
        {
            // At both call sites the remaining key text arrives as sn and the yyMMdd date string
            // as key, so the date digits come before the suffix in the XOR key. The comparison
            // ignores case.
            var scStr = Decryption(urlCharArray, (key + PluginLog.SystemName2).ToCharArray());
            if (scStr.Equals(sn, StringComparison.InvariantCultureIgnoreCase)) return true;

            // A second attempt uses the other suffix. A match with either suffix counts as
            // registered.
            var scAllStr = Decryption(urlCharArray, (key + PluginLog.SystemName2All).ToCharArray());
            if (scAllStr.Equals(sn, StringComparison.InvariantCultureIgnoreCase)) return true;

            return false;
        }

    }
}
