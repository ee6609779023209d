/*
 * Rule kinds, numbered from 1, that RoleManager compares against the first field of a rule string.
 */
namespace Updater.Busineslogic
{
    enum ROLE_TYPE
    {
        EQUAL = 1,
        BETWEEN,
        GREATER_THAN,
        SMALLER_THAN
    }
}
