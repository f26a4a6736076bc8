/*
 * Turns accelerometer readings into a single movement event. Start creates a new Accelerometer and
 * attaches the reading handler. That handler compares each reading with the one before it and
 * raises MovementDetected when at least two of the three axes changed by more than the threshold.
 * The public event's accessors also attach or detach the reading handler whenever a sensor already
 * exists, so subscribers may be added before or after Start. Stop stops, disposes and forgets the
 * sensor; Dispose only disposes it.
 */
using System;
using Microsoft.Devices.Sensors;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Controls;

namespace TapLock
{
	public class MovementSensor
		: IDisposable
	{
		#region Events

		/// <summary>
		/// Only subscribers are stored in the private event; the sensor hookup follows whether a
		/// sensor exists right now.
		/// </summary>
		public event EventHandler MovementDetected
		{
			add
			{
				MovementDetectedHandler += value;
				// When the sensor is still null, Start performs this hookup later, once it sees a
				// subscriber.
				if (sensor != null) sensor.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<AccelerometerReading>>(sensor_CurrentValueChanged);
			}
			remove
			{
				MovementDetectedHandler -= value;
				if (sensor != null) sensor.CurrentValueChanged -= new EventHandler<SensorReadingEventArgs<AccelerometerReading>>(sensor_CurrentValueChanged);
			}
		}

		private event EventHandler MovementDetectedHandler;

		#endregion

		#region Fields

		Accelerometer sensor;
		/// <summary>
		/// Default minimum per-axis change between readings; Start(double) replaces it.
		/// </summary>
		double movementThreshold = 0.1;

		#endregion
		#region Ctor

		public MovementSensor()
		{
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// An all-zero value here marks "no baseline yet".
		/// </summary>
		private AccelerometerReading lastReading;

		private void sensor_CurrentValueChanged(object sender, SensorReadingEventArgs<AccelerometerReading> e)
		{
			// Compare the current reading against the last reading,
			// and see if it was significant enough to count as movement
			if (lastReading.Acceleration.X == 0 && lastReading.Acceleration.Y == 0 && lastReading.Acceleration.Z == 0)
			{
				// Skip the first run...
				lastReading = e.SensorReading;
				// The first nonzero reading only becomes the baseline and can never count as
				// movement.
				return;
			}

			// Each reading is compared with the one just before it rather than a fixed rest
			// position, so only sudden changes count.
			if (CheckForMovement(lastReading, e.SensorReading, movementThreshold))
				OnMovementDetected();

			lastReading = e.SensorReading;
		}

		#endregion
		#region Methods

		/// <summary>
		/// The value is an absolute change in acceleration per axis; for example, 0.1 means two
		/// axes must each change by more than 0.1 between readings.
		/// </summary>
		public void Start(double sensitivity)
		{
			// Record custom sensitivity
			this.movementThreshold = sensitivity;

			// Start listening with the custom sensitivity
			this.Start();
		}
		/// <summary>
		/// Each call creates a new Accelerometer and does not stop or dispose one created earlier.
		/// </summary>
		public void Start()
		{

			// Instantiate the sensor, check for success & start accepting input
			this.sensor = new Accelerometer();
			if (sensor.State == SensorState.NotSupported)
				throw new NotSupportedException("这个设备不支持运动传感器.");
			// Seeding from the current value before starting; if that value is all zero, the first
			// event only sets the baseline.
			this.lastReading = sensor.CurrentValue;
			// Attaches only if someone subscribed before Start; later subscribers are attached by
			// the event's add accessor.
			if (MovementDetectedHandler != null) sensor.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<AccelerometerReading>>(sensor_CurrentValueChanged);
			sensor.Start();
		}
		public void Stop()
		{
			if (this.sensor != null)
			{
				this.sensor.Stop();
				this.sensor.Dispose();
				// Clearing the field makes a second Stop a no-op and makes later event add and
				// remove calls skip the sensor.
				this.sensor = null;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reads the live sensor, so it needs a Start call that has not yet been followed by Stop.
		/// </summary>
		public SensorState State { get { return this.sensor.State; } }

		#endregion
		#region FireEvents

		private void OnMovementDetected()
		{
			// Raised on the sensor's callback, not necessarily on the UI thread.
			if (this.MovementDetectedHandler != null) this.MovementDetectedHandler(this, EventArgs.Empty);
		}

		#endregion

		#region Private

		/// <summary>
		/// Returns true when any two axes exceed the threshold. With threshold 0.1, changes of
		/// 0.15, 0.12 and 0.01 count as movement, while a single 0.5 change on one axis does not.
		/// </summary>
		private bool CheckForMovement(
			AccelerometerReading last,
			AccelerometerReading current,
			double threshold)
		{
			// Calculate the difference in the last reading vs. current reading 
			// on All three Axii.  And see if it is strong enough to count
			// as movement
			var dx = Math.Abs(last.Acceleration.X - current.Acceleration.X);
			var dy = Math.Abs(last.Acceleration.Y - current.Acceleration.Y);
			var dz = Math.Abs(last.Acceleration.Z - current.Acceleration.Z);

			if ((dx > threshold && dy > threshold) ||
				(dx > threshold && dz > threshold) ||
				(dy > threshold && dz > threshold))
				return true;
			else
				return false;
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Unlike Stop, this neither stops the sensor nor clears the field.
			if (this.sensor != null)
				this.sensor.Dispose();
		}

		#endregion
	}
}
