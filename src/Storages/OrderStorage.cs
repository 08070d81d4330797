using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Storages
{
    /// <summary>The device's fiscal sales, kept as one JSON file under the user's local application data.</summary>
    internal class OrderStorage
    {
        private readonly string _path;

        public OrderStorage(Guid deviceId)
        {
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DatecsCashRegister", deviceId + ".json");
        }

        /// <summary>Null when no sale is stored for the order.</summary>
        public OrderEntity TryGetOrderEntityByOrderId(Guid orderId)
            => Load().LastOrDefault(order => order.OrderId == orderId);

        public void Save(OrderEntity orderEntity)
        {
            var orders = Load();
            orders.Add(orderEntity);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(orders));
        }

        private List<OrderEntity> Load()
            => File.Exists(_path) ? JsonConvert.DeserializeObject<List<OrderEntity>>(File.ReadAllText(_path)) : new List<OrderEntity>();
    }
}
