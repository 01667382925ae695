/*
 * Callback raised with the sender and each new status of an order.
 */
namespace RpcService
{
    public delegate void ReportOrderStatus(object sender, OrderStatus orderStatus);
}
