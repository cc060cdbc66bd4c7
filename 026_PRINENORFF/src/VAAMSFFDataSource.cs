using System;
using System.Collections.Generic;
using System.Linq;

using SOLRELIO;
using SOLRELIO.FF;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.Configuration;
using System.Reflection;

using PRINENOR.Core;
using System.IO;

namespace PRINENOR.FF
{
	#region VAAMSFFDataSource
	public class VAAMSFFDataSource : VAFFDataSource, IAMSDataSource
	{
		public VAAMSFFDataSource( )
		{
		}

		public VAAMSFFDataSource( NamedProperties connectionProperties )
			: base( connectionProperties )
		{
			ConnectionProperties = connectionProperties;
		}

		public void Initialize( IAMSChannel channel )
		{
			_Channel = channel;
			_FFDeviceConfiguration = new FFDeviceConfiguration( this );

			if( (object)_Channel != null )
			{
				// The channel is requested before the configuration is loaded and the server
				// properties are set.
				_Channel.RequestChannel(this);
				_FFDeviceConfiguration.Load(ConfigurationPath);
				
				(_Channel as IAMSChannel).Server.ConnectionProperties = ConnectionProperties;
				_FFDeviceConfiguration.Initialize();
				LoadFDAConfiguration();
			}
		}

		public override DiagnosticInfo Initialize( )
		{
			DiagnosticInfo diagnosticInfo = new DiagnosticInfo( StatusCode.Good );

			if( (object)_Channel != null )
			{
				_Channel.RequestChannel( this );
			}

			InitializeData( );
			_Channel.ConnectionProperties = ConnectionProperties;

			if( _Channel is IAMSChannel &&
				(_Channel as IAMSChannel).Server != null )
			{
				(_Channel as IAMSChannel).Server.ConnectionProperties = ConnectionProperties;
			}
			GetRegisterRange( "DortaTro" );
			return diagnosticInfo;
		}

		#region dispose data
		protected override void Dispose( bool disposing )
		{
			// Forward the 'disposing' flag.
			base.Dispose( disposing );
		}

		#endregion
	}
	#endregion
}
