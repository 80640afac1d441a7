/*
 * Checks that LinqEntityBase.Attach queues an entity in a LINQ to SQL DataContext as an insert or
 * an update, and that Detach stops change tracking. Order carries the table and key attributes the
 * DataContext needs to accept it.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Extreme.SPFramework.DomainModel;
using Xunit;

namespace Extreme.SPFramework.Tests
{
    public class LinqEntityTests
    {
        [Table(Name = "Orders")]
        public class Order : LinqEntityBase, INotifyPropertyChanging, INotifyPropertyChanged
        {
            public event PropertyChangingEventHandler PropertyChanging;
            public event PropertyChangedEventHandler PropertyChanged;

            [Column(IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
            public int Id { get; set; }

            public bool IsTracked
            {
                // True while any handler is subscribed to either change event; the test expects
                // Detach to turn it false.
                get { return PropertyChanging != null || PropertyChanged != null; }
            }
        }

        [Fact]
        public void AttachQueuesNewEntitiesForInsertAndOthersForUpdateOnce()
        {
            // The connection is never opened.
            var context = new DataContext("Data Source=nowhere");
            var added = new Order { Id = 1 };
            // Only this entity has a UniqueId, so it is queued as an update while the one without
            // is queued as an insert.
            var existing = new Order { Id = 2, UniqueId = Guid.NewGuid() };

            added.Attach(context);
            existing.Attach(context);
            // Attaching the same entity a second time must not queue it twice; Assert.Single on
            // Updates checks that.
            existing.Attach(context);

            ChangeSet changes = context.GetChangeSet();
            Assert.Same(added, Assert.Single(changes.Inserts));
            Assert.Same(existing, Assert.Single(changes.Updates));

            Assert.True(existing.IsTracked);
            existing.Detach();
            Assert.False(existing.IsTracked);
        }
    }
}
