/*
 * Declares an account service class that has no members or behaviour.
 */
using Logistik.Feature.Settings;

namespace Logistik.Feature.Account;

public class AccountService
{
}
