/*
 * Declares five status values, numbered zero through four in declaration order.
 */
namespace ServerHelper.JsonModel
{
    public enum States
    {
        EXIST,
        NOEXIST,
        FALL,
        SUCESS,
        AWAIT,
    }
}
