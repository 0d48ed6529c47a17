/*
 * Four API generations, valued zero to three in declaration order.
 */
namespace TalviTo.SMI.Tools.Common.APIVersion
{
    public enum CosMxAPIVersion
    {
        AS_1_1,
        AS_1_2,
        AS_1_3,
        AS_1_4,
    }
}
