/*
 * Defines a data source that ties itself to an AMS channel, and a worker task that reads a range
 * of Modbus holding registers through that source. VAAMSFFDataSource requests its channel, loads
 * the FF device configuration and copies its connection properties down to the channel and its
 * server. VAEventLogTask looks up its EventLogTaskDefinition by task name in the source's
 * configuration. On its own thread it then reads registers from StartAddress toward EndAddress in
 * blocks of at most 32. Each reply either goes to an export file as numbered lines or is appended
 * to an in-memory buffer that GetData drains. _Status and _Data are shared between the worker
 * thread and the Stop, GetTaskStatus and GetData methods.
 */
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

		/// <summary>
		/// Creates a new FFDeviceConfiguration on every call. With a null channel that
		/// configuration is never loaded and no FDA configuration is loaded. Otherwise the channel
		/// is requested first, then the configuration is loaded from ConfigurationPath, and the
		/// server gets this source's connection properties before the configuration and the FDA
		/// data are initialized.
		/// </summary>
		public void Initialize( IAMSChannel channel )
		{
			_Channel = channel;
			_FFDeviceConfiguration = new FFDeviceConfiguration( this );

			if( _Channel != null )
			{
				_Channel.RequestChannel(this);
				_FFDeviceConfiguration.Load(ConfigurationPath);
				
				(_Channel as IAMSChannel).Server.ConnectionProperties = ConnectionProperties;
				_FFDeviceConfiguration.Initialize();
				LoadFDAConfiguration();
			}
		}

		/// <summary>
		/// Requests the channel only if one is set, then copies the connection properties to the
		/// channel and, when it is an IAMSChannel with a server, to that server. The returned
		/// DiagnosticInfo is created Good and is not changed here.
		/// </summary>
		public override DiagnosticInfo Initialize( )
		{
			DiagnosticInfo diagnosticInfo = new DiagnosticInfo( StatusCode.Good );

			if( _Channel != null )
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

	#region VAEventLogTask
	public class VAEventLogTask : DPITask
	{
		/// <summary>
		/// Resolved by Run from the task Name; it stays null until the worker has looked it up.
		/// </summary>
		EventLogTaskDefinition _TaskDefinition;
		MemoryStream _Data;
		// Taken by Run around each change of _Data and by GetData around its swap.
		readonly object _DataLock = new object( );
		IDataSource _DataSource;
		/// <summary>
		/// Opened only by Start(string). While it is set, Run writes lines here instead of
		/// buffering, and Run's finally block closes it and resets it to null.
		/// </summary>
		System.IO.StreamWriter _Exportfile;
		System.Threading.Thread taskThread;

		public VAEventLogTask( string taskName, IDataSource dataSource )
			: base( taskName )
		{
			_DataSource = dataSource;
		}

		/// <summary>
		/// Returns true at once because reading happens on a new thread; any failure shows only
		/// through GetTaskStatus.
		/// </summary>
		public override bool Start( )
		{
			base.Start( );
			_Data = new MemoryStream( );
			_Status = SOLRELIOTaskStatus.Running;
			System.Threading.Thread _Thread = new System.Threading.Thread(Run);
			_Thread.Start();
			return true;
		}

		public override bool Start( string exportFile )
		{
			base.Start( );
			_Data = new MemoryStream( );
			// Opens in append mode, so a repeated export adds to an existing file rather than
			// replacing it.
			_Exportfile = new System.IO.StreamWriter( exportFile, true );
			_Status = SOLRELIOTaskStatus.Running;
			taskThread = new System.Threading.Thread( Run );
			taskThread.Start( );
			return true;
		}

		/// <summary>
		/// Treats data as big-endian 16-bit registers and writes one line per register: the
		/// five-digit running number, a comma and the five-digit unsigned value. For bytes
		/// 0x01,0x2C at count 100 the line is 00100,00300 on a little-endian host. Returns true
		/// once the count passes EndAddress and ignores the rest of data.
		/// </summary>
		bool WriteConfigFile( byte[] data )
		{
			bool stopWrite = false;

			for( int ctr = 0; ctr <= data.Length - 1; ctr += 2 )
			{
				byte[] Value_Point = new byte[2];

				Array.Copy( data, ctr, Value_Point, 0, 2 );

				if( ( Value_Point != null ) &&
					( CheckForValidData( Value_Point ) ) )
				{
					Value_Point = ReverseByteArray( Value_Point );
					// Zero upper bytes keep the result within 0 to 65535, so the five-digit format
					// never needs a sign.
					byte[] Value = new byte[4];

					Array.Copy( Value_Point, 0, Value, 0, 2 );
					Int32 Value_data = BitConverter.ToInt32( Value, 0 );
					_Exportfile.WriteLine(ExportedRegisterCount.ToString("00000") + "," + Value_data.ToString("00000"));
					ExportedRegisterCount++;
					Log.Info( System.Threading.Thread.CurrentThread.ManagedThreadId,
						System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().Name, "_RegNumber in WriteConfigFile : "+ ExportedRegisterCount.ToString() );

					if( ExportedRegisterCount > _TaskDefinition.EndAddress )
					{
						stopWrite = true;
						break;
					}
				}
			}

			return stopWrite;
		}

		/// <summary>
		/// Swaps the two bytes of each pair, so {0x01,0x2C,0xAB,0xCD} becomes
		/// {0x2C,0x01,0xCD,0xAB}. An odd final byte is not copied and stays zero.
		/// </summary>
		byte[] ReverseByteArray( byte[] data )
		{
			byte[] reverseByteArray = new byte[data.Length];
			byte[] currentByte = new byte[2];
			int i = 0;

			for( int j = 2; j <= data.Length; j += 2 )
			{
				currentByte = new byte[2];

				Array.Copy( data, j - 2, currentByte, 0, 2 );

				Array.Reverse( currentByte );

				reverseByteArray[i] = currentByte[0];
				i++;

				reverseByteArray[i] = currentByte[1];
				i++;
			}

			return reverseByteArray;
		}

		/// <summary>
		/// Rejects input only when exactly eight of its bytes are 0xFF. Any other count, including
		/// an empty array, is accepted.
		/// </summary>
		bool CheckForValidData( byte[] data ) 
		{
			int count = 0;
			List<byte> dataList = data.ToList();

			if( dataList != null && dataList.Count > 0 )
				dataList.ForEach( D => { if( (int)D == 255 ) count++; } );

			return !( count == 8 );
		}

		/// <summary>
		/// Worker body. Any early return sets Aborted, an exception sets Error, and the finally
		/// block leaves Aborted and Error as they are.
		/// </summary>
		void Run( )
		{
			try
			{
				if( _DataSource == null )
				{
					_Status = SOLRELIOTaskStatus.Aborted;
					return;
				}

				VAFFDataSource vaFFDataSource = _DataSource as VAFFDataSource;

				if( vaFFDataSource == null ||
					String.IsNullOrEmpty( Name ) ||
					vaFFDataSource.FFDeviceConfiguration == null )
				{
					_Status = SOLRELIOTaskStatus.Aborted;
					return;
				}

				_TaskDefinition = vaFFDataSource.FFDeviceConfiguration.GetTaskDefinition( Name ) as EventLogTaskDefinition;
				
				if( _TaskDefinition == null )
				{
					_Status = SOLRELIOTaskStatus.Aborted;
					return;
				}

				// With StartAddress 100 and EndAddress 200 this gives 100, so each block is 32
				// registers and the first read ends at 132; the last, shorter block ends at 200.
				TotalRegisterCount = _TaskDefinition.EndAddress - _TaskDefinition.StartAddress;

				// Block size in registers: 32, or the whole range when it is shorter. register is
				// the exclusive end of the current block and exportedRegister is its start.
				int ctr = TotalRegisterCount >= 32 ? 32 : TotalRegisterCount;
				int register = _TaskDefinition.StartAddress + ctr;
				int exportedRegister;
				// ExportedRegisterCount numbers the export lines and advances per register, apart
				// from exportedRegister, which advances per block.
				ExportedRegisterCount = exportedRegister = _TaskDefinition.StartAddress;
				// Zero padding for a failed block in buffer mode. It is sized from the first
				// block, and in that mode no later block is longer.
				byte[] badCommByteArray = new byte[ctr * 2];

				ModbusOverFFFrame readResponseFrame ;
				DiagnosticInfo diagnosticInfo;

				// Stop ends the loop by changing _Status. The check runs before each block, so a
				// block already in progress still finishes.
				while( ( exportedRegister < _TaskDefinition.EndAddress ) &&
					_Status == SOLRELIOTaskStatus.Running )
				{
					readResponseFrame = null;
					diagnosticInfo = null;
					// Block reads go to slave 254 and request register minus exportedRegister
					// registers. BuildFrame takes a byte count and halves it back.
					ModbusOverFFFrame readRequestFrame = BuildFrame( 254, exportedRegister, ( register - exportedRegister ) * 2 );
					StatusCode statusCode = vaFFDataSource.Read( new OperationContext( ), readRequestFrame, out readResponseFrame, out diagnosticInfo );
					if( StatusCode.IsGood( statusCode ) &&
						( ( readResponseFrame != null ) && ( readResponseFrame.Data != null ) ) )
					{
						if( ( _Exportfile != null ) )
						{
							exportedRegister = register;
							WriteConfigFile( readResponseFrame.Data );
							register = GetAddress( register + ctr );
						}
						else
						{
							exportedRegister = register;
							lock( _DataLock )
							{
								// Setting Capacity to exactly the new length before writing keeps
								// the internal array the same size as the content. Because of
								// this, GetBuffer in GetData returns no unused tail after
								// successful reads.
								_Data.Capacity = (int)_Data.Length + readResponseFrame.Data.Length;
								_Data.Write( readResponseFrame.Data, 0, readResponseFrame.Data.Length );
							}
							register = GetAddress( register + ctr );
						}
					}
					else if( _Exportfile != null && statusCode.Code == StatusCode.IllegalDataAddress.Code )
					{
						// On an illegal address in export mode, falls back to single-register
						// reads from exportedRegister through register inclusive, sent to the
						// source's own Address instead of 254. A failed single read still gets a
						// line with value 00000, so the numbering stays continuous.
						for( ; exportedRegister <= register; exportedRegister++ )
						{
							ctr = 1;
							ModbusOverFFFrame readFrame = BuildFrame( ( ( DataSource ) vaFFDataSource ).Address, exportedRegister, ctr * 2 );

							if( StatusCode.IsGood( vaFFDataSource.Read( new OperationContext( ), readFrame, out readResponseFrame, out diagnosticInfo ) ) &&
								( ( readResponseFrame != null ) && ( readResponseFrame.Data != null ) ) )
							{
								if( ( _Exportfile != null ) )
								{
									WriteConfigFile( readResponseFrame.Data );
								}
							}
							else
							{
								_Exportfile.WriteLine( ExportedRegisterCount.ToString( "00000" ) + ",00000" );
								ExportedRegisterCount++;
							}
						}
						// After the fallback, exportedRegister is one past the old register and
						// the next block starts there. For a failed block 100 to 132, single reads
						// cover 100 through 132 and the next block is 133 to 165.
						ctr = 32;
						register = exportedRegister;
						register = GetAddress( register + ctr );
					}
					else if( _DataSource.GetCommunicationStatus() != 0 ) 
					{
						// A nonzero communication status from the data source ends the task with
						// Error, and no padding is written for this block.
						_Status = SOLRELIOTaskStatus.Error;
						break;
					}
					else
					{
						// Without an export file a failed block is padded in the buffer. An
						// illegal address adds 2 zero bytes, and any other failure adds zero
						// bytes for the block's registers.
						lock( _DataLock )
						{
							_Data.Capacity = (int)_Data.Length + ( register - exportedRegister ) * 2;

							if( statusCode.Code == StatusCode.IllegalDataAddress.Code )
							{
								_Data.Write( new byte[2], 0, 2);
							}
							else
							{
								_Data.Write( badCommByteArray, 0, ( register - exportedRegister ) * 2 );
							}
						}
						exportedRegister = register;

						register = GetAddress( register + ctr );
					}

					System.Threading.Thread.Sleep( 2 );
				}
			}
			catch( Exception ex)
			{
				_Status = SOLRELIOTaskStatus.Error;
				Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
					System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
			}
			finally
			{
				// The 99999,99999 line ends the export. It is written on every exit path,
				// including abort and error, whenever a file was opened.
				if( _Exportfile != null )
				{
					_Exportfile.WriteLine("99999,99999");
					_Exportfile.Flush();
					_Exportfile.Close();
					_Exportfile.Dispose(); 
					_Exportfile = null;
				}

				// Both a normal finish and a Stop end as Done, so the worker never leaves the
				// status at Stopped.
				if( _Status == SOLRELIOTaskStatus.Running ||
					_Status == SOLRELIOTaskStatus.Stopped )
				{
					_Status = SOLRELIOTaskStatus.Done;
				}
			}
		}

		/// <summary>
		/// Addresses up to EndAddress pass through unchanged. A higher address is clamped to
		/// EndAddress, so the last block ends there. With EndAddress 200, an input of 232 returns
		/// 200.
		/// </summary>
		int GetAddress( int address )
		{
			int readAddress = 0;
			try
			{
				if( address <= _TaskDefinition.EndAddress )
				{
					readAddress = address;
				}
				else
				{
					// Steps down one at a time with a 1 ms sleep each, so clamping 232 to 200
					// takes 32 steps.
					while( address != _TaskDefinition.EndAddress )
					{
						address--;
						System.Threading.Thread.Sleep( 1 );
					}
					readAddress = address;
				}
			}
			catch( Exception ex )
			{
				// If _TaskDefinition is null, the resulting exception is logged here and 0 is
				// returned.
				Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
					System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
			}
			
			return readAddress;
		}

		/// <summary>
		/// Only sets the flag and waits 10 ms. It does not join the worker, which may still be
		/// inside a read and later turns Stopped into Done.
		/// </summary>
		public override bool Stop( )
		{
			_Status = SOLRELIOTaskStatus.Stopped;
			System.Threading.Thread.Sleep( 10 );
			return true;
		}

		/// <summary>
		/// Builds a Modbus read-holding-registers request (function 0x03). noOfBytes becomes a
		/// register count rounded up, so 64 bytes adds 32 to Quantity and 3 bytes adds 2. The
		/// register is cut to 16 bits: 40000 is stored as the Int16 -25536, which has the same bit
		/// pattern.
		/// </summary>
		private ModbusOverFFFrame BuildFrame( int address, int register, int noOfBytes )
		{
			ModbusOverFFFrame frame;
			frame = new ModbusOverFFFrame
			{
				SlaveAddress = ( byte )address,
				FunctionCode = ( byte )0x03,
				Address = ( Int16 )( register & 0xFFFF ),
			};

			frame.Quantity += (Int16)((noOfBytes + 1) / 2);
			return frame;
		}

		/// <summary>
		/// Hands over the buffered bytes and starts a fresh stream, so each call returns only the
		/// data read since the previous call. Returns null when nothing is buffered. Run writes
		/// under the same lock, so no block goes to a stream already handed over.
		/// </summary>
		public override object GetData( )
		{
			if( ( _Data != null ) && ( _Data.Length > 0 ) )
			{
				lock( _DataLock )
				{
					byte[] result = _Data.GetBuffer( );
					_Data = new MemoryStream( );
					_Data.Position = 0;
					_Data.SetLength( 0 );

					return result;
				}
			}
			else
			{
				return null;
			}
		}

		public override SOLRELIOTaskStatus GetTaskStatus( )
		{
			return _Status;
		}


		protected override void Dispose( bool isDisposable )
		{
			if( isDisposable )
			{
				// The cast to object makes this a reference comparison and bypasses any ==
				// operator the definition type declares.
				if( ( object ) _TaskDefinition != null )
				{
					_TaskDefinition.Dispose( );
					_TaskDefinition = null;
				}

				if( _Data != null )
				{
					_Data.Dispose( );
					_Data = null;
				}

				_DataSource = null;
				_Status = SOLRELIOTaskStatus.Stopped;
			}
			base.Dispose( isDisposable );
		}
	}
	#endregion
}
