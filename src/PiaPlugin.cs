//////////////////////////
//  PiaPlugin C#ラッパー
//////////////////////////
public class PiaPlugin
{
    //----------------------
    //  定数宣言
    //----------------------
    public const int StationIndexInvalid = -1;      // 無効なステーションインデックス

    //----------------------
    //  型定義
    //----------------------
    public enum ResultValue : uint  //処理結果
    {
        /// <summary>
        /// Success is 0, and IsSuccess treats every other value as failure.
        /// </summary>
        Success = 0,            //成功
        ProgrammingError,       //プログラミングミス
    }

    public struct Result    //処理結果
    {
        public ResultValue resultValue;
        public Result(ResultValue value)
        {
            resultValue = value;
        }
        public bool IsSuccess()
        {
            return (resultValue == ResultValue.Success);
        }
    };
    
    /// <summary>
    /// Always reports that no session migration is in progress.
    /// </summary>
    public static bool IsSessionMigrating()
    {
        return false;
    }

    /// <summary>
    /// Shared preset results, so callers need not construct a Result for either outcome.
    /// </summary>
    public static readonly Result SuccessResult = new Result(ResultValue.Success);
    public static readonly Result ProgrammingErrorResult = new Result(ResultValue.ProgrammingError);
}
