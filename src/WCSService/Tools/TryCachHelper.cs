/*
 * Runs a delegate inside a catch-all try. The database variants create a fresh SqlSugarClient
 * through SugarClient.GetInstance on every call and dispose it in finally. The string-returning
 * variants give back the exception message, or string.Empty when the delegate finished. The Tran
 * variants wrap the delegate between BeginTran and CommitTran and roll back when either of them or
 * the delegate throws. One overload also takes a shared int flag so that overlapping calls do not
 * run the body twice at once.
 */
using SqlSugar;
using System;
using System.CodeDom;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Threading;

namespace WCSService
{
    /// <summary>
    /// 系统异常AOP
    /// </summary>
    public class TryCachHelper
    {
        /// <summary>
        /// Any exception is discarded, so the caller cannot tell success from failure.
        /// </summary>
        public static void TryExecute(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception)
            {

            }
            finally
            {

            }
        }
        public static string TryExecute2(Action action)
        {
            string msg = string.Empty;
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            finally
            {

            }
            return msg;
        }
        /// <summary>
        /// If GetInstance itself throws, client stays null, and the ?. in finally skips disposal.
        /// </summary>
        public static string TryExecute(Action<SqlSugarClient> action)
        {
            string msg = string.Empty;
            SqlSugarClient client = null;
            try
            {
                client = WCS_Run.SugarClient.GetInstance();
                action.Invoke(client);

            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            finally
            {
                client?.Dispose();
            }
            return msg;
        }
        /// <summary>
        /// The same string carries either the func's result or the exception message.
        /// </summary>
        public static string TryFuncExecute(Func<SqlSugarClient, string> func)
        {
            string msg = string.Empty;
            SqlSugarClient client = null;
            try
            {
                client = WCS_Run.SugarClient.GetInstance();
                msg = func.Invoke(client);

            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            finally
            {
                client?.Dispose();
            }
            return msg;
        }

        public static void TryExecute(Action<SqlSugarClient> action, string methodName)
        {
            SqlSugarClient client = null;
            try
            {

                client = WCS_Run.SugarClient.GetInstance();
                action.Invoke(client);

            }
            catch (Exception)
            {

            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Returns the failure message after rollback, or string.Empty once the commit succeeded.
        /// </summary>
        public static string TryTranExecute(Action<SqlSugarClient> action)
        {
            string msg = string.Empty;
            SqlSugarClient client = null;
            try
            {
                client = WCS_Run.SugarClient.GetInstance();
                client.Ado.BeginTran();
                action.Invoke(client);
                client.Ado.CommitTran();
            }
            catch (Exception e)
            {
                msg = e.Message;
                // A throw from CommitTran also reaches this rollback.
                client?.Ado.RollbackTran();
            }
            finally
            {
                client?.Dispose();
            }
            return msg;
        }

        /// <summary>
        /// loc acts as a busy flag shared by callers. Exchange stores 1 and returns the previous
        /// value, so only a caller that saw 0 runs the body. For example, two threads start with
        /// loc=0: the first gets 0 and runs, and the second gets 1 and returns string.Empty at
        /// once, the same as a success.
        /// </summary>
        public static string TryTranExecute(Action<SqlSugarClient> action, ref int loc)
        {
            string msg = string.Empty;
            if (Interlocked.Exchange(ref loc, 1) == 0)
            {
                SqlSugarClient client = null;
                try
                {
                    client = WCS_Run.SugarClient.GetInstance();
                    client.Ado.BeginTran();
                    action.Invoke(client);
                    client.Ado.CommitTran();
                }
                catch (Exception e)
                {
                    msg = e.Message;
                    client?.Ado.RollbackTran();
                }
                finally
                {
                    client?.Dispose();
                    // The flag is cleared in finally so the next call can run, even after a
                    // failure.
                    Interlocked.Exchange(ref loc, 0);
                }
            }
            return msg;
        }

        /// <summary>
        /// Returns the func's result after commit, or null after any failure and rollback.
        /// </summary>
        public static object TryTranFuncExecute(Func<SqlSugarClient, object> func)
        {
            object msg = null;
            SqlSugarClient client = null;
            try
            {
                client = WCS_Run.SugarClient.GetInstance();
                client.Ado.BeginTran();
                msg = func.Invoke(client);
                client.Ado.CommitTran();
            }
            catch (Exception)
            {
                msg = null;
                client?.Ado.RollbackTran();
            }
            finally
            {
                client?.Dispose();
            }
            return msg;
        }

        /// <summary>
        /// Same as the string-returning transactional overload, but any failure message is
        /// discarded.
        /// </summary>
        public static void TryTranExecute(Action<SqlSugarClient> action, string methodName)
        {
            SqlSugarClient client = null;
            try
            {
                client = WCS_Run.SugarClient.GetInstance();
                client.Ado.BeginTran();
                action.Invoke(client);
                client.Ado.CommitTran();
            }
            catch (Exception)
            {
                client?.Ado.RollbackTran();
            }
            finally
            {
                client?.Dispose();
            }
        }





    }



}
