rem Placeholder of the install script of the virtual camera driver: registers the camera device.
echo VSeeFaceCamera> Devices.txt
