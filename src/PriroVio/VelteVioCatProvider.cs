/*
 * Reports the log category enum type and enables the VelteVio category by default, deferring every
 * other category's default to the base provider.
 */
using System;

namespace PriroVio
{
    public class VelteVioCatProvider : TaldaRio.LogCatProvider
    {
        public override Type GetCategories()
        {
            return typeof(VelteVioLogCategories);
        }

        public override bool IsDefaultEnabled(Enum category)
        {
            // The category must be a VelteVioLogCategories value; any other enum type makes this
            // cast throw.
            VelteVioLogCategories plCategory = (VelteVioLogCategories)category;
            switch (plCategory)
            {
                case VelteVioLogCategories.VelteVio:
                    return true;
                default:
                    break;
            }
            return base.IsDefaultEnabled(category);
        }
    }
}
