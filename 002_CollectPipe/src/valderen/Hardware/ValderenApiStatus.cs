namespace valderen.Hardware
{
    /// <summary>
    /// Result of every valderenUSDK.dll call (see USDK4). Only the results the code checks are
    /// named; the SDK returns them as a 32-bit integer with 0 for success.
    /// </summary>
    enum ValderenApiStatus
    {
        STATUS_SUCCESS = 0,
        STATUS_PRODUCT_NOT_SUPPORT,
        STATUS_FUNCTION_NOT_SUPPORT
    }
}
