/*
 * Names three combining functions, Single, And and Or, each stored in one byte.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EFunction : byte
{ 
    Single,
    And,
    Or
}
