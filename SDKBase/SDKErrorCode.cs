/*
 * Numeric SDK error codes, with explicit values from 1001 through 1004.
 */
namespace SDKBase {
    public enum SDKErrorCode {
        Underage = 1001, //未成年
        UnNamed = 1002, //未实名
        JTUnderrAge = 1003, //剑灵等渠道国家要求的年龄

        UnNet = 1004,
    }
}
