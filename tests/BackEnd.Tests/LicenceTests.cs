/*
 * Checks that the offline licence check refuses a key that does not match the user, a malformed
 * key, and empty or blank user names.
 */
namespace BackEnd.Tests;

public class LicenceTests
{
    [Fact]
    public void OfflineCheckRefusesAWrongKeyAndAnEmptyUser()
    {
        Assert.False(RUser.User.VerifyIflowUser("Photo Lab Ltd", "2345678ABCDEFGHJKLMNPQRS2345678"));
        Assert.False(RUser.User.VerifyIflowUser("Photo Lab Ltd", "not a key"));
        Assert.False(RUser.User.VerifyIflowUser("", ""));
        Assert.False(RUser.User.VerifyIflowUser(" ", "2345678ABCDEFGHJKLMNPQRS2345678"));
    }
}
