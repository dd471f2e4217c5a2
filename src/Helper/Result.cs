/*
 * Carries the outcome of an operation as a success flag, an optional message and optional attached
 * data, behind the IResult contract. The exception constructor always marks failure and picks the
 * most specific message it can reach. For an Entity Framework UpdateException wrapped as the inner
 * exception, that is the database error text two levels down. Otherwise it is the inner or outer
 * exception's message.
 */
using VELTADEX.Contracts;
using System;
using System.Linq;

namespace VELTADEX.UTL.Helper
{
    public class Result : IResult
    {
        static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Result));

        #region Public Constructors

        public Result()
        {
        }

        public Result(bool success)
        {
            Success = success;
        }

        public Result(Exception ex)
        {
            this.Success = false;
            if (ex.InnerException != null)
            {
                var updateException = ex.InnerException as System.Data.Entity.Core.UpdateException;
                // Only this branch logs, and it needs all three: an EntityFramework source, an
                // UpdateException, and a further wrapped exception.
                if (ex.InnerException.Source == "EntityFramework" && updateException != null && updateException.InnerException != null)
                {
                    this.Message = updateException.InnerException.Message;
                    // The logged value is the entity key of the first affected entry, or null when
                    // there are none.
                    log.Error(ex, "ServiceResult exception: {message}", updateException.StateEntries.FirstOrDefault()?.EntityKey);
                }
                else
                {
                    this.Message = ex.InnerException.Message ?? ex.Message;
                }
            }
            else
            {
                this.Message = ex.Message;
            }
        }

        public Result(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public Result(bool success, object data, string message)
        {
            Success = success;
            Message = message;
            RelatedData = data;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool Success { get; set; }

        public object RelatedData { get; set; }

        public string Message { get; set; }

        #endregion Public Properties
    }
}
