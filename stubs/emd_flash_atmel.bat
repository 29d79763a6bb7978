@echo off
rem Stand-in for the Atmel eMD flash script, which runs only on Windows with the Atmel tools and
rem cannot be had here. It flashes nothing: it checks that the firmware file it is given exists,
rem and exits 0, or 1 when the file is missing.
echo emd_flash_atmel.bat: stand-in, nothing is flashed.
if not exist "%~1" (
    echo Firmware file "%~1" not found.
    exit /b 1
)
echo Firmware file "%~1" found.
exit /b 0
