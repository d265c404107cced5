/*
 * Holds the name, description and picture URL shared by module records. Name and Description are
 * virtual, so subclasses can change how they are read.
 */
namespace Syromex.AppFramework.Services
{
	internal class BaseInfo : MarshalByRefLifetimeObject, IBaseInfo
	{
		protected string name;
		protected string description;
		protected string pictureUrl;

        public BaseInfo()
        {
        }

		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public virtual string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public string PictureUrl
		{
			get
			{
				return pictureUrl;
			}
			set
			{
				pictureUrl = value;
			}
		}
	}
}
