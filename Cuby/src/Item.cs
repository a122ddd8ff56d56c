/*
 * An abstract actor held by a pawn. On creation it takes its Owner as Holder when that owner is a
 * Pawn and registers itself with AddItem, and on destruction it unregisters with DelItem. It
 * reports IsOnlyOwnerReplicated as true.
 */
using System;
using dalbeVia;
using dalbeVia.Graphics;

namespace Cuby
{
    public abstract class Item
        : Actor
    {
        public const byte NUM_ITEM_GROUPS = 10;

        public Item NextItem;

        public Pawn Holder { get; private set; }

        public string ItemName;

        public Type PickupType;

        public byte GroupIndex;

        public byte GroupOffset;

        public override bool IsOnlyOwnerReplicated { get { return true; } }


        public override void Tick(float InDeltaTime)
        {
        }

        public virtual void RenderOverlay(SpriteRenderer InCanvas)
        {
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            ItemName = "Item";
        }

        protected override void Created()
        {
            base.Created();
            // A null or non-Pawn owner leaves Holder null, and the ?. calls then skip
            // registration.
            Holder = Owner as Pawn;
            Holder?.AddItem(this);
        }

        protected override void Destroyed()
        {
            base.Destroyed();
            Holder?.DelItem(this);
        }
    }
}
