/*
 * The empty non-generic IProduct gives products of every payment system one common type, while the
 * generic form binds a product to its system.
 */
namespace TaldaRio
{
    public interface IProduct
    {
    }

    public interface IProduct<TPaymentSystem, TProduct> : IProduct
        where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
        where TProduct : IProduct<TPaymentSystem, TProduct>
    {
    }
}
