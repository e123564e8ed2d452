/*
 * Holds the string constant event_test_buy_money as an event identifier for use elsewhere.
 */
using CyroNor.TapOdyssey;

public static class GPGSIds
{
    public const string event_test_buy_money = "GPGS_EVENT_ID_PLACEHOLDER";
}
