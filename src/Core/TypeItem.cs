using System;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 名前（ページ名・表示文字列）を持つ命令
    /// </summary>
    public class TypeItem : CommandItem
    {
        private string typeName;

        public override ProfileLevel Kind
        {
            get
            {
                return ProfileLevel.String;
            }
            // The kind is fixed, so assignments are ignored.
            set
            {
            }
        }

        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                typeName = value;
            }
        }

        /// <summary>
        /// A name has no number; it reads as 0 and assignments are ignored.
        /// </summary>
        public override int Value
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public TypeItem()
        {
            TypeName = null;
        }

        public TypeItem(TypeItem ls)
            : base(ls)
        {
            TypeName = ls.TypeName;
        }

        public override IAudioLink Clone()
        {
            return new TypeItem(this);
        }

        public override void Connect(IValueReader f, IDeviceContext u)
        {
            base.Connect(f, u);
            // The name follows the base data in the stream.
            TypeName = f.ReadString();
        }
    }
}
