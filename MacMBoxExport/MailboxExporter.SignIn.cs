/*
 * Runs an interactive OAuth authorization-code sign-in. It starts a local HTTP listener, opens the
 * authorization page in the default browser and waits for one redirect carrying the code. From
 * that callback it stores the location value and, if no error was reported, resolves the
 * data-center hosts through GetDC. It then sends the browser a short confirmation and exchanges
 * the code for tokens through ExchangeCodeForTokensAsync. It returns 0 only when every step
 * succeeds; each failure is logged through LogDll and gives -1.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Waits for exactly one request on the listener, with no timeout, so the method does not
        /// return until the browser is redirected or an exception occurs.
        /// </summary>
        public async Task<int> HandleCallback()
        {
            try
            {
                using (HttpListener listener = new HttpListener())
                {
                    // The listener is started before the browser opens, so an early redirect is
                    // not lost; the redirect reaches it only if ZRUri points at this prefix.
                    listener.Prefixes.Add("http://localhost:8000/");
                    listener.Start();

                    // The scope and redirect URI are escaped because they are embedded as
                    // query-string values.
                    string scope = Uri.EscapeDataString(ConstantsDll.RetStr95);

                    string authUrl = $"https://{ConstantsDll.RetStr1664}/oauth/v2/auth?client_id={ConstantsDll.ZCID}&response_type=code&access_type=offline&scope={scope}&redirect_uri={Uri.EscapeDataString(ConstantsDll.ZRUri)}";

                    try
                    {
                        // UseShellExecute is required to open a URL in the default browser;
                        // without it the process start treats the URL as an executable path and
                        // throws.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = authUrl,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        string details = string.Format("{0}", ex);
                        LogDll.WriteErrorLog("\r\n执行" + "错误信息：" + details + "\r\n");
                        return -1;
                    }

                    // 等待并处理回调
                    var context = await listener.GetContextAsync();
                    var request = context.Request;
                    string authCode = request.QueryString["code"];
                    // The provider's error parameter is read separately from the code so that
                    // failures can be told apart from successful grants.
                    string callbackState = request.QueryString["error"];
                    string code = request.QueryString["code"];
                    // Stored in shared ConstantsDll state, where GetDC reads it to choose the data
                    // center.
                    ConstantsDll.location = request.QueryString["location"];

                    if (string.IsNullOrEmpty(code))
                    {
                        LogDll.WriteErrorLog("错误：code获取失败");
                        return -1; // 获取code失败退出
                    }

                    //  判断类型
                    int dataCenterResult = 18;
                    // The data-center lookup runs only when no error came back; otherwise
                    // dataCenterResult keeps its initial value of 18.
                    if (string.IsNullOrEmpty(callbackState))
                    {
                        if (ConstantsDll.ZLType == "Z")
                        {
                            // GetDC fills the account-host and mail-host fields by reference;
                            // ZLType "Z" selects the Z pair, and any other value selects the ZD
                            // pair.
                            dataCenterResult = GetDC(ConstantsDll.location, ref ConstantsDll.DataCenterZ, ref ConstantsDll.MailDataCenterZ);
                        }
                        else
                        {
                            dataCenterResult = GetDC(ConstantsDll.location, ref ConstantsDll.DataCenterZD, ref ConstantsDll.MailDataCenterZD);
                        }
                        // A GetDC result other than RetInt630 means an unknown location.
                        if (dataCenterResult != ConstantsDll.RetInt630)
                        {
                            LogDll.WriteErrorLog("错误：此账号没有邮箱");
                            return -1; // 没有邮箱退出
                        }
                        if (ConstantsDll.ZLType == "Z")
                        {
                            // Removes that literal host fragment from the resolved mail host
                            // before later use.
                            ConstantsDll.MailDataCenterZ = ConstantsDll.MailDataCenterZ.Replace("sharelocal.mail.example", "");
                        }
                        else
                        {
                            ConstantsDll.MailDataCenterZD = ConstantsDll.MailDataCenterZD.Replace("sharelocal.mail.example", "");
                        }
                    }

                    // The browser gets this same confirmation page even when an error parameter is
                    // present, because the error is checked only after the reply is sent.
                    var responseBytes = System.Text.Encoding.UTF8.GetBytes("你好,赋权成功！");

                    // 设置响应的内容长度，注意使用 long 类型
                    context.Response.ContentLength64 = responseBytes.Length;

                    // 通过响应流写入响应文本
                    await context.Response.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);

                    // 关闭响应流，完成响应
                    context.Response.Close();

                    // 停止监听器
                    listener.Stop();

                    if (!string.IsNullOrEmpty(callbackState))
                    {
                        LogDll.WriteErrorLog("\r\n错误信息：" + callbackState + "\r\n");
                        return -1; // 有error退出
                    }
                    if (string.IsNullOrEmpty(authCode))
                    {
                        LogDll.WriteErrorLog("没有code，终止程序");
                        return -1; // 没有code退出
                    }

                    // 18 is the value set before the lookup, checked here before the token
                    // exchange.
                    if (dataCenterResult == 18)
                    {
                        LogDll.WriteErrorLog("请求错误：请求为null");
                        return -1;
                    }
                    // 用code换token
                    if (await ExchangeCodeForTokensAsync(authCode, ConstantsDll.DataCenterZ) != ConstantsDll.RetInt630)
                    {
                        // A result other than RetInt630 from the exchange is treated as missing
                        // tokens.
                        Console.WriteLine("Failed to obtain access token or refresh token.");
                        LogDll.WriteErrorLog("Failed to obtain access token or refresh token.");
                        return -1; // token是null退出
                    }

                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Formatting the exception with {0} logs its full ToString text, including the
                // stack trace.
                string details = string.Format("{0}", ex);
                LogDll.WriteErrorLog("\r\n执行" + "错误信息：" + details + "\r\n");
                return -1;
            }
        }
    }
}
