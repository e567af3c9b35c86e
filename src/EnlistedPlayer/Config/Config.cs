/*
 * Empty settings type that SubModule fills by deserializing config.json.
 */
namespace EnlistedPlayer.Config
{
    class Config
    {
    }
}
