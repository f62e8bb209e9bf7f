/*
 * Exposes one static Hashtable, TestCases, for internal code to share.
 */
using System.Collections;

internal class TestCaseStore
{
    internal static Hashtable TestCases;
}
