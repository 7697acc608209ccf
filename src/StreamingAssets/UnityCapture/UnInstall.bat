rem Placeholder of the uninstall script of the virtual camera driver: removes the camera device.
del Devices.txt
