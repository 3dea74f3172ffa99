/*
 * Builds Predicate delegates for list searches; each captures its argument and tests one field of
 * the element for equality with it: method type name, method type class, or result code group
 * number.
 */
using System;
using WELRORA.SPCDatabase;


namespace WELRORA.CondorSigma
{
    internal class Predicates
    {
        public static Predicate<IMethod> ByMethodTypeName(String typename)
        {
            return mtype =>
            {
                return mtype.MethodType.Name == typename;
            };
        }
        public static Predicate<MethodTypeCache> ByMethodTypeClassName(String classname)
        {
            return cache =>
            {
                return cache.MethodTypeClass == classname;
            };
        }
        public static Predicate<RCGR_ResultcodeGroups> ByResultcodeGroupNr(int? groupnr)
        {
            return rcgr =>
            {
                return rcgr.RCGR_ResultcodeGroupNr == groupnr;
            };
        }
    }
}
